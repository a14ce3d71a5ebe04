namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>shape_point</c> table.
/// </summary>
public class ShapePointDto
{
    public string ShapeId { get; set; } = "";
    public int Sequence { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double DistanceTravelled { get; set; }
}
