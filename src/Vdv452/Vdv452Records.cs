/*
 * Declares the records a parsed VDV 452 feed is built from, plus the stop times and shape points
 * derived from them. Journeys name a variant and a timing group; Vdv452Timetable walks the
 * variant's points with that group's travel and dwell seconds to produce Vdv452StopTime values.
 * Vdv452Feed turns variant points that have coordinates into Vdv452ShapePoint values. Being
 * records, all compare by value.
 */
namespace Prireto.Integration.VDV.Vdv452;

public record Vdv452Operator(string Code, int? No, string? Name);

public record Vdv452Point
{
    public string Id { get; init; } = "";
    /// <summary>1 for a stop; other types are not stops.</summary>
    public int PointTypeNo { get; init; }
    public int PointNo { get; init; }
    public string? Name { get; init; }
    public string? ShortName { get; init; }
    public int? RefPointNo { get; init; }
    public string? RefPointName { get; init; }
    public string? PlatformName { get; init; }
    public string? GlobalId { get; init; }
    public int? ZoneNo { get; init; }
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public bool IsBoardable { get; init; }
}

public record Vdv452Line
{
    public string Id { get; init; } = "";
    public string ShortName { get; init; } = "";
    public string? DisplayName { get; init; }
    public int? RouteType { get; init; }
    public string? OperatorCode { get; init; }
    public string? GlobalId { get; init; }
}

public record Vdv452Variant
{
    public string Id { get; init; } = "";
    public string LineId { get; init; } = "";
    public int LineNo { get; init; }
    public string VariantCode { get; init; } = "";
    public string? Name { get; init; }
    public int? DirectionNo { get; init; }
    public string? OriginPointId { get; init; }
    public string? OriginName { get; init; }
    public string? DestinationPointId { get; init; }
    public string? DestinationName { get; init; }
    public double Distance { get; init; }
}

public record Vdv452VariantPoint
{
    public string VariantId { get; init; } = "";
    public int Sequence { get; init; }
    public string PointId { get; init; } = "";
    public long? DestinationNo { get; init; }
    public int? ZoneNo { get; init; }
    public bool NoBoarding { get; init; }
    public bool NoAlighting { get; init; }
    /// <summary>
    /// Nullable; a shape point takes 0 when it is null, while a stop time passes the null on.
    /// </summary>
    public double? DistanceTravelled { get; init; }
}

public record Vdv452DayType(int No, string? Text);

/// <summary>
/// Ties one operating day to a day type number, the kind of number a journey's DayTypeNo holds.
/// </summary>
public record Vdv452CalendarDay(DateOnly OperatingDay, int DayTypeNo, string? Text);

public record Vdv452Destination(long No, string? Text, string? SideText);

public record Vdv452Journey
{
    public string Id { get; init; } = "";
    public string LineId { get; init; } = "";
    public string VariantId { get; init; } = "";
    public int DayTypeNo { get; init; }
    /// <summary>Seconds after midnight of the operating day.</summary>
    public int StartTimeSeconds { get; init; }
    /// <summary>
    /// Selects which travel and dwell entries of Vdv452Timetable apply to this journey.
    /// </summary>
    public int TimingGroupNo { get; init; }
    public int? JourneyTypeNo { get; init; }
    public int? BlockNo { get; init; }
    public long? DestinationNo { get; init; }
    public string? Headsign { get; init; }
    public string? ExternalName { get; init; }
}

public record Vdv452Transfer(long No, string? Name, string FromPointId, string ToPointId, int? MinimumTransferSeconds, int? MaximumTransferSeconds);

/// <summary>
/// Example: a start of 28800 in timing group 1 over P1, P2, P4, with 300 and 420 travel seconds and
/// 30 dwell at P2, gives arrival and departure 28800/28800, 29100/29130 and 29550/29550.
/// </summary>
public record Vdv452StopTime(int Sequence, string PointId, int ArrivalSeconds, int DepartureSeconds, double? DistanceTravelled, bool NoBoarding, bool NoAlighting);

public record Vdv452ShapePoint(string ShapeId, int Sequence, double Latitude, double Longitude, double DistanceTravelled);
