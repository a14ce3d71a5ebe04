using Prireto.Integration.VDV.Entities;

namespace Prireto.Integration.VDV.Vdv452;

/// <summary>
/// A parsed VDV 452 feed: its version, its records and the timetable of its timing groups.
/// </summary>
public class Vdv452Feed
{
    public VdvFeedVersion Version { get; set; } = new();
    public List<Vdv452Operator> Operators { get; } = new();
    public Dictionary<string, Vdv452Point> Points { get; } = new();
    public Dictionary<string, Vdv452Line> Lines { get; } = new();
    public Dictionary<string, Vdv452Variant> Variants { get; } = new();
    /// <summary>The points of each variant, by variant id.</summary>
    public Dictionary<string, List<Vdv452VariantPoint>> VariantPoints { get; } = new();
    public List<Vdv452DayType> DayTypes { get; } = new();
    public List<Vdv452CalendarDay> CalendarDays { get; } = new();
    public List<Vdv452Destination> Destinations { get; } = new();
    public List<Vdv452Journey> Journeys { get; } = new();
    public List<Vdv452Transfer> Transfers { get; } = new();
    public Vdv452Timetable? Timetable { get; set; }

    /// <summary>
    /// Per variant, its points that have coordinates, in sequence; the shape id is the variant id.
    /// A repeated sequence keeps its first point, as line_variant_point does.
    /// </summary>
    public IEnumerable<Vdv452ShapePoint> EnumerateShapePoints()
    {
        foreach (var (variantId, variantPoints) in VariantPoints)
        {
            foreach (var variantPoint in variantPoints.OrderBy(variantPoint => variantPoint.Sequence).DistinctBy(variantPoint => variantPoint.Sequence))
            {
                if (Points.TryGetValue(variantPoint.PointId, out var point) && point.Latitude is { } latitude && point.Longitude is { } longitude)
                    yield return new Vdv452ShapePoint(variantId, variantPoint.Sequence, latitude, longitude, variantPoint.DistanceTravelled ?? 0);
            }
        }
    }
}
