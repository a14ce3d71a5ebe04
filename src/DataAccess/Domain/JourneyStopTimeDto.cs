/*
 * Holds one journey_stop_time row: a Vdv452StopTime as walked by Vdv452Timetable, tagged with its
 * journey, line and day type.
 */
namespace Prireto.Integration.VDV.DataAccess.Domain;

/// <summary>
/// A row of the <c>journey_stop_time</c> table.
/// </summary>
public class JourneyStopTimeDto
{
    public string JourneyId { get; set; } = "";
    public int Sequence { get; set; }
    public string PointId { get; set; } = "";
    public string LineId { get; set; } = "";
    public int DayTypeNo { get; set; }
    /// <summary>
    /// Seconds of the operating day, which can pass 86400 after midnight.
    /// </summary>
    public int ArrivalTime { get; set; }
    public int DepartureTime { get; set; }
    public double? DistanceTravelled { get; set; }
    public bool NoBoarding { get; set; }
    public bool NoAlighting { get; set; }
}
