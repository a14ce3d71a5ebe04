/*
 * Holds one point row: a Vdv452Point whose reference point is a string id where the record has an
 * int number.
 */
namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>point</c> table.
/// </summary>
public class PointDto
{
    public string Id { get; set; } = "";
    public int PointTypeNo { get; set; }
    public int PointNo { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? RefPointId { get; set; }
    public string? RefPointName { get; set; }
    public string? PlatformName { get; set; }
    public string? GlobalId { get; set; }
    public int? ZoneNo { get; set; }
    /// <summary>
    /// Nullable; Vdv452Feed.EnumerateShapePoints skips a point that lacks either coordinate.
    /// </summary>
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public bool IsBoardable { get; set; }
}
