/*
 * Holds what the route queries return: a line with its variants, a variant's destination as seen
 * from a journey, and a stop on a route in order.
 */
namespace Prireto.Integration.VDV.Domain.API;

public class Route
{
    public string RouteId { get; set; } = "";
    public string RouteShortName { get; set; } = "";
    public string RouteLongName { get; set; } = "";
    public int RouteType { get; set; }
    public string? RouteColor { get; set; }
    public string? RouteTextColor { get; set; }
    public string AgencyId { get; set; } = "";
    /// <summary>
    /// Starts as an empty list; LoadRoutesAsync defaults includeVariants to false, while the
    /// example passes true before counting.
    /// </summary>
    public IList<RouteVariant> Variants { get; set; } = new List<RouteVariant>();
}

/// <summary>
/// Carries the same kinds of value as LineVariantDto under the names DirectionId, OriginStopId and
/// DestinationStopId.
/// </summary>
public class RouteVariant
{
    public string VariantId { get; set; } = "";
    public string VariantCode { get; set; } = "";
    public string? Name { get; set; }
    public int? DirectionId { get; set; }
    public string? OriginStopId { get; set; }
    public string? OriginName { get; set; }
    public string? DestinationStopId { get; set; }
    public string? DestinationName { get; set; }
    public double Distance { get; set; }
}

public class RouteDestination
{
    public string TripId { get; set; } = "";
    public string VariantId { get; set; } = "";
    public string StopId { get; set; } = "";
    public string StopName { get; set; } = "";
    public string RouteId { get; set; } = "";
    public string? VariantCode { get; set; }
    public int? DirectionId { get; set; }
}

public class RouteStop
{
    public string StopId { get; set; } = "";
    public string StopName { get; set; } = "";
    public double StopLat { get; set; }
    public double StopLon { get; set; }
    public string RouteId { get; set; } = "";
    public int StopSequence { get; set; }
    /// <summary>
    /// Text here, while the variant types keep the direction as a nullable int.
    /// </summary>
    public string? Direction { get; set; }
}
