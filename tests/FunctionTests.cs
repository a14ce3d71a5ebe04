/*
 * Checks the reader's timetable queries against the sample feed imported before each test: one
 * journey with its stops and shape, the departures at a stop within a time window, and the
 * connections reachable from a stop. Times go in as seconds after midnight of the service day, so
 * 28800 is 08:00:00 and a window of 3600 ends at 09:00:00.
 */
namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Tests;

public class FunctionTests : IAsyncLifetime
{
    private static readonly DateOnly Monday = SampleFeed.Monday;

    /// <summary>
    /// xUnit runs this before every test, and the expectations below assume the sample feed is the
    /// current import, since other test classes drop or empty the schema.
    /// </summary>
    public Task InitializeAsync() => Vdv.ResetAsync();

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task LoadShapeJourneyStopAsync_GivesTheJourneyItsStopsAndItsShape()
    {
        var journey = await Vdv.Reader.LoadShapeJourneyStopAsync("J1");

        Assert.Equal(("J1", "V1a", "L1", "OPA"), (journey!.TripId, journey.VariantId, journey.RouteId, journey.AgencyId));
        // Each entry reads sequence:stop:arrival:departure. Only S2 shows a dwell, arriving 08:05
        // and leaving 08:06.
        Assert.Equal(["1:S1:08:00:00:08:00:00", "2:S2:08:05:00:08:06:00", "3:S10:08:16:00:08:16:00"],
            journey.Stops.Select(stop => $"{stop.Sequence}:{stop.StopId}:{stop.AimedArrivalTime}:{stop.AimedDepartureTime}"));
        Assert.Equal([0.0, 1000.0, 2000.0], journey.Shapes.Select(shape => shape.Distance));
        Assert.Null(await Vdv.Reader.LoadShapeJourneyStopAsync("J9"));
        // A journey outside the given operator gives null, just as an unknown journey does, not an
        // empty result.
        Assert.Null(await Vdv.Reader.LoadShapeJourneyStopAsync("J1", "OPB"));
    }

    [Fact]
    public async Task LoadShapeJourneyStopAsync_CountsHoursPastMidnightOnFromTwentyFour()
    {
        var journey = await Vdv.Reader.LoadShapeJourneyStopAsync("J2");

        // J2 runs past midnight, and its times keep counting from 24 instead of wrapping to 00, so
        // later stops still sort later.
        Assert.Equal(("24:01:40", "24:07:40"), (journey!.Stops[1].AimedArrivalTime, journey.Stops[2].AimedArrivalTime));
    }

    [Fact]
    public async Task LoadStopMonitoringAsync_GivesTheDeparturesInTheWindow_InTimeOrder()
    {
        var visits = await Vdv.Reader.LoadStopMonitoringAsync("S2", Monday, 28800, 3600);

        Assert.Equal(["J1", "J3", "J5"], visits.Select(visit => visit.MonitoredVehicleJourney.FramedVehicleJourneyRef.DatedVehicleJourneyRef));
        var first = visits[0].MonitoredVehicleJourney;
        Assert.Equal(("L1", "OPA", 1, "Harbour", "S1", "2026-03-02"), (first.RouteRef, first.OperatorRef, first.DirectionRef, first.DestinationName, first.OriginRef, first.FramedVehicleJourneyRef.DataFrameRef));
        Assert.Equal(new DateTime(2026, 3, 2, 8, 6, 0), first.MonitoredCall.AimedDepartureTime);
    }

    [Fact]
    public async Task LoadStopMonitoringAsync_KeepsToTheLimitTheFiltersAndTheCalendar()
    {
        async Task<string> Journeys(DateOnly day, string? routeId = null, int limit = 50, string? operatorId = null)
            => string.Join(",", (await Vdv.Reader.LoadStopMonitoringAsync("S2", day, 28800, 3600, routeId, limit, operatorId))
                .Select(visit => visit.MonitoredVehicleJourney.FramedVehicleJourneyRef.DatedVehicleJourneyRef));

        Assert.Equal("J1,J3", await Journeys(Monday, limit: 2));
        Assert.Equal("J3", await Journeys(Monday, routeId: "L2"));
        Assert.Equal("J3", await Journeys(Monday, operatorId: "OPB"));
        // Two days after Monday no day type is active, so nothing runs.
        Assert.Equal("", await Journeys(Monday.AddDays(2)));
    }

    [Fact]
    public async Task LoadStopMonitoringAsync_ShowsAJourneyOfTheDayBeforePastMidnight_WithItsOwnDay()
    {
        // Tuesday from 0 to 3600 finds J2 of Monday, whose S2 departure at 24:02:40 falls at
        // 00:02:40 the next morning. DataFrameRef still names Monday as its service day.
        var visit = Assert.Single(await Vdv.Reader.LoadStopMonitoringAsync("S2", Monday.AddDays(1), 0, 3600));

        Assert.Equal(("J2", "2026-03-02"), (visit.MonitoredVehicleJourney.FramedVehicleJourneyRef.DatedVehicleJourneyRef, visit.MonitoredVehicleJourney.FramedVehicleJourneyRef.DataFrameRef));
        Assert.Equal(new DateTime(2026, 3, 3, 0, 2, 40), visit.MonitoredVehicleJourney.MonitoredCall.AimedDepartureTime);
        // Monday's own first hour stays empty, so a time past 24:00 counts only for the following
        // day.
        Assert.Empty(await Vdv.Reader.LoadStopMonitoringAsync("S2", Monday, 0, 3600));
    }

    [Fact]
    public async Task LoadConnectionRoutesAsync_GivesTheFirstDeparturePerRouteAndStop_HereAndAcrossTransfers()
    {
        // An arrival at 29000 with a window of 1200 allows departures up to 30200. J5 is reached
        // at S10 through its 60-second transfer from S2, while J1 and J3 leave S2 itself and have
        // no transfer time. J1 and J5 both run L1 but leave different stops, so each keeps its own
        // row.
        var connections = await Vdv.Reader.LoadConnectionRoutesAsync("S2", Monday, 29000, 1200);

        Assert.Equal(["J5:S10:60", "J1:S2:", "J3:S2:"], connections.Select(connection => $"{connection.TripId}:{connection.StopId}:{connection.MinimumTransferTime}"));
        Assert.Equal((new TimeOnly(8, 5), "L1", "Operator A"), (connections[0].AimedDepartureTime, connections[0].RouteId, connections[0].AgencyName));
    }

    [Fact]
    public async Task LoadConnectionRoutesAsync_KeepsToTheTransferTimeTheExclusionTheLimitAndTheCalendar()
    {
        async Task<string> Trips(int arrival, DateOnly day, string? excludeRouteId = null, int limit = 50)
            => string.Join(",", (await Vdv.Reader.LoadConnectionRoutesAsync("S2", day, arrival, 1200, excludeRouteId, limit)).Select(connection => connection.TripId));

        // J5 leaves the linked S10 at 29100, before 29050 plus the 60 transfer seconds.
        Assert.Equal("J1,J3", await Trips(29050, Monday));
        // J1 and J5 both run L1, so excluding it leaves J3.
        Assert.Equal("J3", await Trips(29000, Monday, excludeRouteId: "L1"));
        Assert.Equal("J5,J1", await Trips(29000, Monday, limit: 2));
        Assert.Equal("", await Trips(29000, Monday.AddDays(2)));
    }
}
