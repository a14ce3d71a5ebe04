/*
 * Holds a stop with its codes, position, zone and parent station, and the lines calling at it;
 * Routes starts empty.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class Stop
{
    public string StopId { get; set; } = "";
    public string? StopCode { get; set; }
    public string? StopName { get; set; }
    public string? PlatformCode { get; set; }
    /// <summary>
    /// Coordinates are plain doubles here, while PointDto allows them to be null.
    /// </summary>
    public double StopLat { get; set; }
    public double StopLon { get; set; }
    public string? ZoneId { get; set; }
    public string? GlobalId { get; set; }
    public string? ParentStation { get; set; }
    public string? ParentStationName { get; set; }
    public IList<StopRoute> Routes { get; set; } = new List<StopRoute>();
}

public class StopRoute
{
    public string RouteId { get; set; } = "";
    public string RouteShortName { get; set; } = "";
    public string? RouteLongName { get; set; }
    public int RouteType { get; set; }
}
