/*
 * Imports feeds through the writer and checks the result directly in the vdv tables with SQL. It
 * compares row counts with the reported statistics, checks stop times derived from travel and
 * dwell seconds, and checks that a second feed replaces the first while a failed import leaves the
 * first untouched. It also checks the responses for cancellation, for failure and for no import at
 * all. Tests that need an empty schema drop and recreate it; the rest reset to the sample feed
 * first.
 */
using Microsoft.EntityFrameworkCore;
using Prireto.Common.Core;
using Prireto.Integration.VDV.Entities;
using Prireto.Integration.VDV.Vdv452;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Tests;

public class ImportTests
{
    [Fact]
    public async Task SaveFeedAsync_FillsEveryTable_AndCountsItsRows()
    {
        // Dropping and recreating first means the tables start empty, so each table count equals
        // exactly the rows this import wrote.
        Vdv.Management.RemoveAllStructures();
        Vdv.Management.CreateAllStructures();

        var response = await Vdv.Writer.SaveFeedAsync(SampleFeed.Create());

        Assert.Equal(ResponseStatus.Success, response.Status);
        var statistics = response.Value!;
        var counted = new Dictionary<string, long>
        {
            ["operator"] = statistics.Operators, ["point"] = statistics.Points, ["line"] = statistics.Lines,
            ["line_variant"] = statistics.LineVariants, ["line_variant_point"] = statistics.LineVariantPoints,
            ["shape_point"] = statistics.ShapePoints, ["day_type"] = statistics.DayTypes, ["calendar_day"] = statistics.CalendarDays,
            ["destination"] = statistics.Destinations, ["transfer"] = statistics.Transfers, ["journey"] = statistics.Journeys,
            ["journey_stop_time"] = statistics.JourneyStopTimes
        };
        // Twelve tables are compared with the statistics here. feed_version, the thirteenth, has
        // no count and is checked on its own below.
        foreach (var (table, count) in counted)
            Assert.Equal(await Vdv.ScalarAsync($"SELECT COUNT(*) FROM vdv.{table}"), count);
        // The three operators are OPA, OPB and opa, kept apart although they differ only in case.
        // X1 is the one point of the five that is not a stop.
        Assert.Equal((3L, 5L, 8L, 7L, 14L), (statistics.Operators, statistics.Points, statistics.LineVariantPoints, statistics.ShapePoints, statistics.JourneyStopTimes));
        // S3 has no coordinates, so V2a keeps only its first shape point.
        Assert.Equal(1L, await Vdv.ScalarAsync("SELECT COUNT(*) FROM vdv.shape_point WHERE shape_id = 'V2a'"));
        // concat_ws joins the current version's columns with '|' so that a single string compares
        // them all.
        Assert.Equal("7|2026-03-02|Standard|0|sample|feed-1|Publisher|1.0|2026-03-01 12:00:00", await Vdv.ScalarAsync(
            "SELECT concat_ws('|', base_version, valid_from, schema_variant, profile, source_name, source_tag, publisher_name, exporter_version, imported_at) FROM vdv.feed_version WHERE is_current"));
    }

    [Fact]
    public async Task SaveFeedAsync_TimesStopsFromTravelAndDwellSeconds()
    {
        await Vdv.ResetAsync();

        // J1 starts 28800 at S1; 300 s to S2, where it dwells 60 s; 600 s on to S10, no dwell given.
        Assert.Equal("1:28800:28800,2:29100:29160,3:29760:29760", await Vdv.ScalarAsync(
            "SELECT string_agg(concat_ws(':', sequence, arrival_time, departure_time), ',' ORDER BY sequence) FROM vdv.journey_stop_time WHERE journey_id = 'J1'"));
        // The journey ends at its last arrival, S10 at 29760.
        Assert.Equal(29760, await Vdv.ScalarAsync("SELECT end_time FROM vdv.journey WHERE id = 'J1'"));
    }

    [Fact]
    public async Task SaveFeedAsync_ASecondFeedReplacesTheFirst_AndBecomesCurrent()
    {
        await Vdv.ResetAsync();
        Assert.Equal("feed-1", (await Vdv.Writer.GetCurrentSourceTagAsync()).Value);

        var response = await Vdv.Writer.SaveFeedAsync(SecondFeed());

        Assert.Equal(ResponseStatus.Success, response.Status);
        // Only the second feed's point remains, and no journeys or stop times survive, so the
        // first feed's rows are removed rather than merged.
        Assert.Equal("OPA,OPC|P9|0|0", await Vdv.ScalarAsync(
            "SELECT concat_ws('|', (SELECT string_agg(id, ',' ORDER BY id) FROM vdv.operator), (SELECT string_agg(id, ',') FROM vdv.point), " +
            "(SELECT COUNT(*) FROM vdv.journey), (SELECT COUNT(*) FROM vdv.journey_stop_time))"));
        Assert.Equal(1L, await Vdv.ScalarAsync("SELECT COUNT(*) FROM vdv.feed_version WHERE is_current"));
        var tag = await Vdv.Writer.GetCurrentSourceTagAsync();
        Assert.Equal((ResponseStatus.Success, "feed-2"), (tag.Status, tag.Value));
    }

    [Fact]
    public async Task SaveFeedAsync_FailingPartway_LeavesTheFirstFeed()
    {
        await Vdv.ResetAsync();

        var second = SecondFeed();
        // A variant with no code makes this import fail partway, unlike the valid second feed in
        // the previous test.
        second.Variants["V9"] = new() { Id = "V9", LineId = "L9", VariantCode = null! };
        var response = await Vdv.Writer.SaveFeedAsync(second);

        Assert.Equal(ResponseStatus.Error, response.Status);
        // The first feed's operators, points and both lines are still present, so the whole
        // replacement is undone on failure. COLLATE "C" orders by byte value, which puts upper
        // case before lower case and S10 before S2 whatever the database locale.
        Assert.Equal("OPA,OPB,opa|S1,S10,S2,S3,X1|2", await Vdv.ScalarAsync(
            "SELECT concat_ws('|', (SELECT string_agg(id, ',' ORDER BY id COLLATE \"C\") FROM vdv.operator), (SELECT string_agg(id, ',' ORDER BY id COLLATE \"C\") FROM vdv.point), " +
            "(SELECT COUNT(*) FROM vdv.line))"));
        Assert.Equal("feed-1", (await Vdv.Writer.GetCurrentSourceTagAsync()).Value);
    }

    private static Vdv452Feed SecondFeed()
    {
        var second = new Vdv452Feed { Version = new VdvFeedVersion { BaseVersion = 8, SourceName = "second", SourceTag = "feed-2", ImportedAt = DateTime.Now } };
        second.Operators.Add(new("OPC", 3, "Operator C"));
        second.Points["P9"] = new() { Id = "P9", PointTypeNo = 1, Name = "Only" };
        return second;
    }

    [Fact]
    public async Task GetCurrentSourceTagAsync_IsNullBeforeAnyImport()
    {
        Vdv.Management.RemoveAllStructures();
        Vdv.Management.CreateAllStructures();

        var tag = await Vdv.Writer.GetCurrentSourceTagAsync();

        // With the tables present but empty, the tag is a successful null, which tells "no import
        // yet" apart from a failure.
        Assert.Equal((ResponseStatus.Success, null), (tag.Status, tag.Value));
    }

    [Fact]
    public async Task SaveFeedAsync_CancelledGivesAWarning_AndAFailureAnError()
    {
        await Vdv.ResetAsync();
        var cancelled = await Vdv.Writer.SaveFeedAsync(SampleFeed.Create(), new CancellationToken(true));
        // A token cancelled from the start gives a Warning that still carries statistics, with no
        // points written.
        Assert.Equal((ResponseStatus.Warning, 0L), (cancelled.Status, cancelled.Value!.Points));

        Vdv.Management.RemoveAllStructures();
        // With the schema dropped, the save returns an Error response and does not throw.
        var failed = await Vdv.Writer.SaveFeedAsync(SampleFeed.Create());
        Assert.Equal(ResponseStatus.Error, failed.Status);
        // Reading the tag then fails too, unlike the null above, because here the tables are gone
        // rather than empty.
        Assert.Equal(ResponseStatus.Error, (await Vdv.Writer.GetCurrentSourceTagAsync()).Status);
    }

    [Fact]
    public async Task DataContext_ReadsTheImportedRows()
    {
        await Vdv.ResetAsync();
        await using var context = Vdv.ReadFactory.Create();

        Assert.Equal(["L1", "L2"], await context.Lines.OrderBy(line => line.Id).Select(line => line.Id).ToListAsync());
        Assert.Equal(3, await context.JourneyStopTimes.CountAsync(stopTime => stopTime.JourneyId == "J1"));
        Assert.Equal(2, await context.CalendarDays.CountAsync(day => day.DayTypeNo == 1));
        // SingleAsync throws unless the reset leaves exactly one feed_version row.
        Assert.Equal("feed-1", (await context.FeedVersions.SingleAsync()).SourceTag);
    }
}
