/*
 * Describes one journey for drawing: its calls at stops, with aimed times and boarding flags, and
 * the shape points of its path, both lists starting empty.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class ShapeJourneyStop
{
    public string TripId { get; set; } = "";
    public string VariantId { get; set; } = "";
    public string RouteId { get; set; } = "";
    public string? Headsign { get; set; }
    public string? AgencyId { get; set; }
    public IList<ShapeJourneyStopStop> Stops { get; set; } = new List<ShapeJourneyStopStop>();
    public IList<ShapeJourneyStopShape> Shapes { get; set; } = new List<ShapeJourneyStopShape>();
}

public class ShapeJourneyStopStop
{
    public int Sequence { get; set; }
    public string StopId { get; set; } = "";
    public string StopName { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Distance { get; set; }
    /// <summary>
    /// Aimed times are strings here, while TripStopInfo uses TimeSpan and MonitoredCall uses
    /// DateTime; VdvTime.ToServiceTime formats second counts as such text, with hours past 24.
    /// </summary>
    public string AimedArrivalTime { get; set; } = "";
    public string AimedDepartureTime { get; set; } = "";
    public bool NoBoarding { get; set; }
    public bool NoAlighting { get; set; }
}

public class ShapeJourneyStopShape
{
    public string ShapeId { get; set; } = "";
    public int Sequence { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Distance { get; set; }
}
