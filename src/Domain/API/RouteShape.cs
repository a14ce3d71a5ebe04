/*
 * Pairs a line's name, colour and distance with the ordered points of one variant's shape; in
 * Vdv452Feed.EnumerateShapePoints a shape id is the variant id, and only points with coordinates
 * are included.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class RouteShape
{
    public string RouteId { get; set; } = "";
    public string ShortName { get; set; } = "";
    public string RouteName { get; set; } = "";
    public string? Color { get; set; }
    public double Distance { get; set; }
    public string VariantId { get; set; } = "";
    public string ShapeId { get; set; } = "";
    public IList<ShapePoint> Points { get; set; } = new List<ShapePoint>();
}

public class ShapePoint
{
    public int Sequence { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
