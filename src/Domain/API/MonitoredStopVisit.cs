/*
 * Shapes the result of LoadStopMonitoringAsync as nested objects: a visit holds one vehicle
 * journey, which holds a journey reference and the call at the monitored stop.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class MonitoredStopVisit
{
    public DateTime RecordedAtTime { get; set; }
    public string MonitoringRef { get; set; } = "";
    /// <summary>
    /// Each nested object starts as a new instance, so a caller can read down the chain, as the
    /// example does, without null checks.
    /// </summary>
    public MonitoredVehicleJourney MonitoredVehicleJourney { get; set; } = new();
}

public class MonitoredVehicleJourney
{
    public string RouteRef { get; set; } = "";
    public string PublishedRouteName { get; set; } = "";
    public string OperatorRef { get; set; } = "";
    public int? DirectionRef { get; set; }
    public string DestinationName { get; set; } = "";
    public string DestinationRef { get; set; } = "";
    public string OriginRef { get; set; } = "";
    public string OriginName { get; set; } = "";
    public bool Monitored { get; set; }
    public FramedVehicleJourneyRef FramedVehicleJourneyRef { get; set; } = new();
    public MonitoredCall MonitoredCall { get; set; } = new();
}

public class FramedVehicleJourneyRef
{
    public string DataFrameRef { get; set; } = "";
    public string DatedVehicleJourneyRef { get; set; } = "";
}

public class MonitoredCall
{
    public string StopPointRef { get; set; } = "";
    public string? StopPointName { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// Aimed times are DateTime values and carry a date as well; the example prints only HH:mm.
    /// </summary>
    public DateTime AimedArrivalTime { get; set; }
    public DateTime AimedDepartureTime { get; set; }
    public bool NoBoarding { get; set; }
    public bool NoAlighting { get; set; }
}
