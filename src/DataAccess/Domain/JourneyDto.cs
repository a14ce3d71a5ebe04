/*
 * Holds one journey row: the fields of a Vdv452Journey plus an EndTime the record lacks, with both
 * times as plain int values.
 */
namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>journey</c> table.
/// </summary>
public class JourneyDto
{
    public string Id { get; set; } = "";
    public string LineId { get; set; } = "";
    public string VariantId { get; set; } = "";
    public int DayTypeNo { get; set; }
    public int StartTime { get; set; }
    /// <summary>
    /// Vdv452Timetable.GetDuration gives a journey's last arrival minus its start.
    /// </summary>
    public int EndTime { get; set; }
    public int TimingGroupNo { get; set; }
    public int? JourneyTypeNo { get; set; }
    public int? BlockNo { get; set; }
    public long? DestinationNo { get; set; }
    public string? Headsign { get; set; }
    public string? ExternalName { get; set; }
}
