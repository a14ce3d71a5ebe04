/*
 * Checks the reader's lookups of lines, stops, shapes, termini, trip calls, day types and the
 * primary operator against the sample feed reset before each test. Most lookups take an operator
 * id that narrows the result to that operator's lines: a single item outside it comes back as
 * null, and a list comes back shorter or empty. LoadStopsAsync also takes dynamic filters, sorts
 * and paging.
 */
using Prireto.Common.Core.Model.Pagination;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Tests;

public class ReadTests : IAsyncLifetime
{
    /// <summary>
    /// The reset is needed before each test also because one test below empties every table.
    /// </summary>
    public Task InitializeAsync() => Vdv.ResetAsync();

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task LoadRouteByIdAsync_GivesTheLineWithItsVariants_WithinTheOperator()
    {
        var route = await Vdv.Reader.LoadRouteByIdAsync("L1");

        // L1 gives its own route type, 0, whereas L2 further down takes a default.
        Assert.Equal(("1", "Central - Harbour", 0, "OPA"), (route!.RouteShortName, route.RouteLongName, route.RouteType, route.AgencyId));
        Assert.Equal(["V1a", "V1b"], route.Variants.Select(variant => variant.VariantId));
        Assert.Null(await Vdv.Reader.LoadRouteByIdAsync("L9"));
        // L2 belongs to OPB, so scoping it to OPA gives null.
        Assert.Null(await Vdv.Reader.LoadRouteByIdAsync("L2", operatorId: "OPA"));
    }

    [Fact]
    public async Task LoadStopByIdAsync_GivesTheStopWithTheLinesCallingThere_WithinTheOperator()
    {
        var stop = await Vdv.Reader.LoadStopByIdAsync("S1");
        Assert.Equal(("CS", "Central Station", "1", "1", "100", "Central"), (stop!.StopCode, stop.StopName, stop.PlatformCode, stop.ZoneId, stop.ParentStation, stop.ParentStationName));
        Assert.Equal(["L1"], stop.Routes.Select(route => route.RouteId));

        // S2 is served by both lines. Scoped to OPA only L1 remains, and without routes the list
        // is empty rather than null. S3 is served by L2 alone, so under OPA the stop itself is
        // null.
        Assert.Equal(["L1", "L2"], (await Vdv.Reader.LoadStopByIdAsync("S2"))!.Routes.Select(route => route.RouteId));
        Assert.Equal(["L1"], (await Vdv.Reader.LoadStopByIdAsync("S2", operatorId: "OPA"))!.Routes.Select(route => route.RouteId));
        Assert.Empty((await Vdv.Reader.LoadStopByIdAsync("S2", includeRoutes: false, operatorId: "OPA"))!.Routes);
        Assert.Null(await Vdv.Reader.LoadStopByIdAsync("S3", operatorId: "OPA"));
    }

    [Fact]
    public async Task LoadStopsAsync_ListsOnlyStops_InIdOrder_WithinTheOperator()
    {
        // X1 is a point but not a stop. The order is not plain text order, in which S10 would come
        // second.
        Assert.Equal(["S1", "S2", "S3", "S10"], (await Vdv.Reader.LoadStopsAsync()).Select(stop => stop.StopId));
        Assert.Equal(["S2", "S3"], (await Vdv.Reader.LoadStopsAsync("OPB")).Select(stop => stop.StopId));
    }

    /// <summary>
    /// Each row gives the field, the operator, the value and the expected stop ids. Matching
    /// ignores case, so "cs" excludes S1. NotEqual keeps S10, whose code is null. % and _ match
    /// only the S3 name that contains them, so they are not LIKE wildcards. The field abbreviation
    /// is not on the list, so all four stops come back.
    /// </summary>
    [Theory]
    [InlineData("name", FilterOperator.Equal, "market SQUARE", "S2")]
    [InlineData("code", FilterOperator.NotEqual, "cs", "S2,S3,S10")]
    [InlineData("name", FilterOperator.Contains, "%", "S3")]
    [InlineData("name", FilterOperator.Contains, "_", "S3")]
    [InlineData("name", FilterOperator.StartsWith, "mar", "S2")]
    [InlineData("name", FilterOperator.EndsWith, "ION", "S1")]
    [InlineData("code", FilterOperator.IsNull, null, "S10")]
    [InlineData("zone", FilterOperator.IsNotNull, null, "S1,S2,S3")]
    [InlineData("abbreviation", FilterOperator.Equal, "x", "S1,S2,S3,S10")]
    public async Task LoadStopsAsync_FiltersOnTheWhiteListedFields(string field, FilterOperator filterOperator, string? value, string expected)
    {
        var filters = new DynamicFilterParams { Filters = [new FilterCriteria { Field = field, Operator = filterOperator, Value = value }] };

        var result = await Vdv.Reader.LoadStopsAsync(filters);

        Assert.Equal(expected, string.Join(",", result.Items.Select(stop => stop.StopId)));
    }

    [Fact]
    public async Task LoadStopsAsync_SortsPagesAndCounts_AndRejectsAnUnknownOperator()
    {
        var sorted = await Vdv.Reader.LoadStopsAsync(new DynamicFilterParams { Sorts = [new SortParam { Field = "name", Descending = true }] });
        // Names in descending order: Market Square, Harbour for S10, Central Station, then S3's
        // name.
        Assert.Equal(["S2", "S10", "S1", "S3"], sorted.Items.Select(stop => stop.StopId));
        var byIdDescending = await Vdv.Reader.LoadStopsAsync(new DynamicFilterParams { Sorts = [new SortParam { Field = "id", Descending = true }] });
        // Descending by id is the exact reverse of the default id order, not of text order.
        Assert.Equal(["S10", "S3", "S2", "S1"], byIdDescending.Items.Select(stop => stop.StopId));

        var page = await Vdv.Reader.LoadStopsAsync(new DynamicFilterParams { Pagination = new PaginationParams { PageNumber = 2, PageSize = 3 } });
        // Page 2 of size 3 skips (2 - 1) * 3 = 3 stops, which leaves S10 alone. TotalCount still
        // counts all four matches, and the page number and size are echoed back.
        Assert.Equal((4, 2, 3), (page.TotalCount, page.PageNumber, page.PageSize));
        Assert.Equal(["S10"], page.Items.Select(stop => stop.StopId));

        var scoped = await Vdv.Reader.LoadStopsAsync(new DynamicFilterParams { Pagination = new PaginationParams { PageSize = 1 } }, "OPB");
        // Scoped to OPB the total is 2, and a page size of 1 keeps only S2.
        Assert.Equal((2, "S2"), (scoped.TotalCount, scoped.Items.Single().StopId));

        // An operator value outside the enum throws NotSupportedException, whereas an unknown
        // field above is only ignored.
        await Assert.ThrowsAsync<NotSupportedException>(() => Vdv.Reader.LoadStopsAsync(
            new DynamicFilterParams { Filters = [new FilterCriteria { Field = "name", Operator = (FilterOperator)99, Value = "x" }] }));
    }

    [Fact]
    public async Task LoadRouteShapesAsync_GivesOneShapePerVariant_Filtered()
    {
        var shapes = await Vdv.Reader.LoadRouteShapesAsync();
        // V2a has a single point, the only one the import kept for it.
        Assert.Equal(["V1a:1,2,3", "V1b:1,2,3", "V2a:1"], shapes.Select(shape => $"{shape.ShapeId}:{string.Join(",", shape.Points.Select(point => point.Sequence))}"));
        // Distance is the route length, 2000, the same as J1's last shape distance.
        Assert.Equal((50.1, 8.1, "Central - Harbour", 2000.0), (shapes[0].Points[1].Latitude, shapes[0].Points[1].Longitude, shapes[0].RouteName, shapes[0].Distance));

        // routeIds matches "2" to V2a although the line ids are L1 and L2, while "L1" below
        // matches by id.
        Assert.Equal(["V2a"], (await Vdv.Reader.LoadRouteShapesAsync(routeIds: ["2"])).Select(shape => shape.VariantId));
        Assert.Equal(["V1a", "V1b"], (await Vdv.Reader.LoadRouteShapesAsync(routeIds: ["L1"])).Select(shape => shape.VariantId));
        Assert.Equal(["V1b"], (await Vdv.Reader.LoadRouteShapesAsync(variantIds: ["V1b"])).Select(shape => shape.VariantId));
        Assert.Equal(["V2a"], (await Vdv.Reader.LoadRouteShapesAsync(operatorId: "OPB")).Select(shape => shape.VariantId));
    }

    [Fact]
    public async Task LoadRoutesAsync_GivesAllLinesWithTheirVariants_WithinTheOperator()
    {
        var routes = await Vdv.Reader.LoadRoutesAsync(includeVariants: true);

        Assert.Equal(["L1:V1a,V1b", "L2:V2a"], routes.Select(route => $"{route.RouteId}:{string.Join(",", route.Variants.Select(variant => variant.VariantId))}"));
        // L2 gives no route type, so it takes the operator settings' default.
        Assert.Equal(3, routes[1].RouteType);
        Assert.Equal(["L2"], (await Vdv.Reader.LoadRoutesAsync(operatorId: "OPB")).Select(route => route.RouteId));
    }

    [Fact]
    public async Task LoadRouteDestinationsAsync_GivesEachTerminusWithItsFirstJourney()
    {
        var destinations = await Vdv.Reader.LoadRouteDestinationsAsync("L1");

        // There is one entry per terminus. V1a ends at S10 and is first served by J1; V1b ends at
        // S1 and is first served by J5.
        Assert.Equal(["S10:V1a:J1:Harbour", "S1:V1b:J5:Central Station"], destinations.Select(destination => $"{destination.StopId}:{destination.VariantId}:{destination.TripId}:{destination.StopName}"));
    }

    [Fact]
    public async Task LoadTripStopInfoAsync_GivesTheCallsInSequence_PastMidnightAsMoreThanADay()
    {
        var calls = await Vdv.Reader.LoadTripStopInfoAsync("J2");

        Assert.Equal(["S10", "S2", "S1"], calls.Select(call => call.StopId));
        // TimeSpan(1, 0, 1, 40) is one day and 100 seconds, the 24:01:40 at S2. The 60-second
        // dwell makes the departure 24:02:40.
        Assert.Equal((new TimeSpan(1, 0, 1, 40), new TimeSpan(1, 0, 2, 40), 1000.0), (calls[1].ArrivalTime, calls[1].DepartureTime, calls[1].ShapeDistTraveled));
        Assert.Empty(await Vdv.Reader.LoadTripStopInfoAsync("J2", "OPB"));
    }

    [Fact]
    public async Task LoadTripStopInfoByRouteAsync_GivesTheStopsOfALinePerDirection()
    {
        var stops = await Vdv.Reader.LoadTripStopInfoByRouteAsync("L1");

        // Direction 1 runs from S1 to S10, and direction 2 runs through the same stops in reverse.
        Assert.Equal(["1:S1", "1:S2", "1:S10", "2:S10", "2:S2", "2:S1"], stops.Select(stop => $"{stop.Direction}:{stop.StopId}"));
        Assert.Empty(await Vdv.Reader.LoadTripStopInfoByRouteAsync("L1", "OPB"));
    }

    [Fact]
    public async Task LoadTripStopInfoByAllRouteAsync_GivesOneRowPerStop()
    {
        var stops = await Vdv.Reader.LoadTripStopInfoByAllRouteAsync();

        // Here stops sort as text, with S10 before S2. S2 is served by both lines but listed once,
        // under L1; scoped to OPB it falls under L2.
        Assert.Equal(["S1:L1", "S10:L1", "S2:L1", "S3:L2"], stops.Select(stop => $"{stop.StopId}:{stop.RouteId}"));
        Assert.Equal(["S2:L2", "S3:L2"], (await Vdv.Reader.LoadTripStopInfoByAllRouteAsync("OPB")).Select(stop => $"{stop.StopId}:{stop.RouteId}"));
    }

    [Fact]
    public async Task LoadActiveDayTypesAsync_GivesTheDayTypesOfTheCalendarDay()
    {
        Assert.Equal([1], await Vdv.Reader.LoadActiveDayTypesAsync(SampleFeed.Monday));
        Assert.Empty(await Vdv.Reader.LoadActiveDayTypesAsync(SampleFeed.Monday.AddDays(2)));
    }

    [Fact]
    public async Task LoadPrimaryOperatorIdAsync_GivesTheFirstOperator_OrNull()
    {
        Assert.Equal("OPA", await Vdv.Reader.LoadPrimaryOperatorIdAsync());

        // Once every table is emptied no operator is left, so the answer is null rather than an
        // error.
        Vdv.Management.RemoveAllData();

        Assert.Null(await Vdv.Reader.LoadPrimaryOperatorIdAsync());
    }
}
