/*
 * Describes a departure reachable at a stop, as LoadConnectionRoutesAsync returns it: the journey
 * and its call, line, operator, aimed times and minimum transfer time.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class ConnectionRoute
{
    public string TripId { get; set; } = "";
    public int StopSequence { get; set; }
    public string StopId { get; set; } = "";
    public string? StopName { get; set; }
    public string RouteId { get; set; } = "";
    public string RouteShortName { get; set; } = "";
    public string RouteLongName { get; set; } = "";
    public int RouteType { get; set; }
    public string AgencyId { get; set; } = "";
    public string AgencyName { get; set; } = "";
    public string? Headsign { get; set; }
    /// <summary>
    /// TimeOnly covers a single day, unlike the stored second counts, which may pass 86400.
    /// </summary>
    public TimeOnly AimedArrivalTime { get; set; }
    public TimeOnly AimedDepartureTime { get; set; }
    public int? MinimumTransferTime { get; set; }
}
