namespace Prireto.Integration.VDV.Vdv452;

/// <summary>
/// The timing groups of a feed: travel seconds between two points and dwell seconds at a point,
/// per timing group. Stop times are walked over the points of a journey's variant.
/// </summary>
public class Vdv452Timetable
{
    private readonly IReadOnlyDictionary<string, List<Vdv452VariantPoint>> _variantPoints;

    public Vdv452Timetable(IReadOnlyDictionary<string, List<Vdv452VariantPoint>> variantPoints)
    {
        _variantPoints = variantPoints;
    }

    public Dictionary<(int TimingGroupNo, string FromPointId, string ToPointId), int> TravelSeconds { get; } = new();
    public Dictionary<(int TimingGroupNo, string PointId), int> DwellSeconds { get; } = new();

    /// <summary>
    /// The first point arrives at the journey's start; each next one after the travel time from
    /// the one before. Departure is arrival plus dwell, 0 when none is given. A repeated sequence
    /// keeps its first point, as line_variant_point does.
    /// </summary>
    public IEnumerable<Vdv452StopTime> EnumerateStopTimes(Vdv452Journey journey)
    {
        if (!_variantPoints.TryGetValue(journey.VariantId, out var variantPoints))
            yield break;

        string? previousPointId = null;
        var departure = 0;
        foreach (var variantPoint in variantPoints.OrderBy(variantPoint => variantPoint.Sequence).DistinctBy(variantPoint => variantPoint.Sequence))
        {
            var arrival = previousPointId == null
                ? journey.StartTimeSeconds
                : departure + TravelSeconds.GetValueOrDefault((journey.TimingGroupNo, previousPointId, variantPoint.PointId));
            departure = arrival + DwellSeconds.GetValueOrDefault((journey.TimingGroupNo, variantPoint.PointId));

            yield return new Vdv452StopTime(variantPoint.Sequence, variantPoint.PointId, arrival, departure,
                variantPoint.DistanceTravelled, variantPoint.NoBoarding, variantPoint.NoAlighting);
            previousPointId = variantPoint.PointId;
        }
    }

    /// <summary>Last arrival less the start; null when the variant has no points.</summary>
    public int? GetDuration(Vdv452Journey journey)
    {
        var last = EnumerateStopTimes(journey).LastOrDefault();
        return last == null ? null : last.ArrivalSeconds - journey.StartTimeSeconds;
    }
}
