/*
 * Holds one call of a journey for LoadTripStopInfoAsync: stop, order, position, times and flags.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class TripStopInfo
{
    public string TripId { get; set; } = "";
    public int StopSequence { get; set; }
    public string StopId { get; set; } = "";
    public string StopName { get; set; } = "";
    public double StopLat { get; set; }
    public double StopLon { get; set; }
    public string RouteId { get; set; } = "";
    /// <summary>
    /// TimeSpan can exceed one day, so times past midnight of the operating day fit, unlike
    /// TimeOnly.
    /// </summary>
    public TimeSpan ArrivalTime { get; set; }
    public TimeSpan DepartureTime { get; set; }
    public double? ShapeDistTraveled { get; set; }
    public bool NoBoarding { get; set; }
    public bool NoAlighting { get; set; }
    public string? Headsign { get; set; }
}
