/*
 * Holds one line_variant row, field for field a Vdv452Variant; origin and destination are given
 * both as point ids and as names.
 */
namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>line_variant</c> table.
/// </summary>
public class LineVariantDto
{
    public string Id { get; set; } = "";
    public string LineId { get; set; } = "";
    public int LineNo { get; set; }
    public string VariantCode { get; set; } = "";
    public string? Name { get; set; }
    public int? DirectionNo { get; set; }
    public string? OriginPointId { get; set; }
    public string? OriginName { get; set; }
    public string? DestinationPointId { get; set; }
    public string? DestinationName { get; set; }
    /// <summary>
    /// A plain double, as in Vdv452Variant, where an unset value is 0.
    /// </summary>
    public double Distance { get; set; }
}
