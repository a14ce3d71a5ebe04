/*
 * Holds one line_variant_point row: a Vdv452VariantPoint with the line id added.
 */
namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>line_variant_point</c> table.
/// </summary>
public class LineVariantPointDto
{
    public string VariantId { get; set; } = "";
    /// <summary>
    /// Both in-memory walkers of variant points sort by Sequence and keep only the first entry of a
    /// repeated value.
    /// </summary>
    public int Sequence { get; set; }
    public string PointId { get; set; } = "";
    public string LineId { get; set; } = "";
    public long? DestinationNo { get; set; }
    public int? ZoneNo { get; set; }
    public bool NoBoarding { get; set; }
    public bool NoAlighting { get; set; }
    public double? DistanceTravelled { get; set; }
}
