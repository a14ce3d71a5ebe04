/*
 * Builds the shared test fixture and a small in-memory VDV 452 feed. One Provider instance
 * supplies the connection string, registry and operator settings to the read and write factories,
 * and the management, writer and reader services are built on those factories. Static fields
 * initialize in declaration order, so the factories exist before the services that take them.
 * ResetAsync rebuilds the structures and imports the sample feed. ScalarAsync runs one query on
 * its own connection so tests can check stored rows directly.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;
using Prireto.Integration.VDV.Domain;
using Prireto.Integration.VDV.Entities;
using Prireto.Integration.VDV.Interfaces;
using Prireto.Integration.VDV.Vdv452;

// The tests share the schema vdv, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Tests;

/// <summary>The library joined as its caller joins it, on the server of VDV_CONNECTION_STRING.</summary>
public static class Vdv
{
    /// <summary>
    /// When the variable is unset, the tests use a local server with default credentials.
    /// </summary>
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("VDV_CONNECTION_STRING")
        ?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

    private static readonly ILoggerFactory Logs = NullLoggerFactory.Instance;
    /// <summary>
    /// One instance fills several constructor parameters, so every service sees the same connection
    /// string and settings.
    /// </summary>
    private static readonly Provider Callers = new();

    public static readonly VdvDataReadContextFactory ReadFactory = new(Callers, Callers, Logs);
    public static readonly VdvDataWriteContextFactory WriteFactory = new(Callers, Callers, Logs);
    public static readonly VdvDataManagementServices Management = new(ReadFactory, Logs);
    public static readonly VdvStaticDataWriteServices Writer = new(WriteFactory, Callers, Logs);
    public static readonly VdvDataReadServices Reader = new(ReadFactory, Logs);

    /// <summary>Fresh structures with the sample feed imported.</summary>
    public static async Task ResetAsync()
    {
        // Removal runs before creation so that no rows from an earlier test survive into the next.
        Management.RemoveAllStructures();
        Management.CreateAllStructures();
        var response = await Writer.SaveFeedAsync(SampleFeed.Create());
        // An import that does not report Success fails the calling test at this point, before any
        // test-specific checks run.
        Assert.Equal(Prireto.Common.Core.ResponseStatus.Success, response.Status);
    }

    public static async Task<object?> ScalarAsync(string sql)
    {
        // Each call opens and disposes its own connection, independent of the library's contexts.
        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        // This returns the first column of the first row, or null when there are no rows.
        return await command.ExecuteScalarAsync();
    }

    private class Provider : IConnectionStringProvider, IDataContextRegistry, IVdvOperatorSettingsProvider
    {
        public string GetConnectionString() => ConnectionString;

        /// <summary>
        /// A new settings object is built on each call; OperatorId matches the feed's "OPA" but not
        /// its lowercase "opa".
        /// </summary>
        public VdvOperatorSettings Get() => new()
        {
            OperatorId = "OPA", OperatorName = "Operator A", OperatorUrl = "https://a.example", TimeZoneInfo = "Europe/Berlin", DefaultRouteType = 3
        };
    }
}

/// <summary>
/// Two operators' lines: L1 (OPA, variants V1a S1-S2-S10 and V1b back) and L2 (OPB, V2a S2-S3);
/// X1 is not a stop; V1a repeats sequence 2 (with X1), and the feed operator "opa" differs from OPA
/// only in case. Day type 1 runs on 2026-03-02 and 03, day type 2 on 2026-03-08.
/// </summary>
public static class SampleFeed
{
    public static readonly DateOnly Monday = new(2026, 3, 2);

    public static Vdv452Feed Create()
    {
        var feed = new Vdv452Feed
        {
            Version = new VdvFeedVersion
            {
                BaseVersion = 7, ValidFrom = Monday, SourceName = "sample", SourceTag = "feed-1",
                PublisherName = "Publisher", ExporterVersion = "1.0", ImportedAt = new DateTime(2026, 3, 1, 12, 0, 0)
            }
        };
        // "opa" is a separate operator entry with its own number, although it matches "OPA" apart
        // from case.
        feed.Operators.AddRange([new("OPA", 1, "Operator A"), new("OPB", 2, "Operator B"), new("opa", 4, "Operator a")]);
        AddPoint(feed, new() { Id = "S1", PointTypeNo = 1, PointNo = 1, Name = "Central Station", ShortName = "CS", PlatformName = "1", ZoneNo = 1, RefPointNo = 100, RefPointName = "Central", Latitude = 50.0, Longitude = 8.0 });
        AddPoint(feed, new() { Id = "S2", PointTypeNo = 1, PointNo = 2, Name = "Market Square", ShortName = "MS", ZoneNo = 2, Latitude = 50.1, Longitude = 8.1 });
        // The name contains % and _, which are wildcard characters in SQL LIKE patterns; this
        // point has no coordinates.
        AddPoint(feed, new() { Id = "S3", PointTypeNo = 1, PointNo = 3, Name = "100% Park_Lane", ShortName = "PL", ZoneNo = 2 });
        AddPoint(feed, new() { Id = "S10", PointTypeNo = 1, PointNo = 10, Name = "Harbour", Latitude = 50.2, Longitude = 8.2 });
        AddPoint(feed, new() { Id = "X1", PointTypeNo = 2, PointNo = 99, Name = "Depot", Latitude = 50.3, Longitude = 8.3 });
        feed.Lines["L1"] = new() { Id = "L1", ShortName = "1", DisplayName = "Central - Harbour", RouteType = 0, OperatorCode = "OPA" };
        feed.Lines["L2"] = new() { Id = "L2", ShortName = "2", DisplayName = "Market - Park", OperatorCode = "OPB" };
        AddVariant(feed, "V1a", "L1", "1", 1, "S1", "S2", "S10");
        // Inserting at index 2 gives the order S1, S2, X1, S10, and X1 shares Sequence 2 with S2.
        // Its DistanceTravelled and NoBoarding keep their defaults.
        feed.VariantPoints["V1a"].Insert(2, new() { VariantId = "V1a", Sequence = 2, PointId = "X1" });
        AddVariant(feed, "V1b", "L1", "2", 2, "S10", "S2", "S1");
        AddVariant(feed, "V2a", "L2", "1", 1, "S2", "S3");
        feed.DayTypes.AddRange([new(1, "Weekday"), new(2, "Sunday")]);
        // Monday plus 6 days is 2026-03-08, the only day of day type 2.
        feed.CalendarDays.AddRange([new(Monday, 1, "Mon"), new(Monday.AddDays(1), 1, "Tue"), new(Monday.AddDays(6), 2, "Sun")]);
        feed.Destinations.Add(new(10, "Harbour", null));
        feed.Transfers.Add(new(1, "Market to Harbour", "S2", "S10", 60, 600));
        // Start times are seconds after midnight: for example 28800 is 08:00 and 86100 is 23:55.
        // J4 is the only journey on day type 2.
        feed.Journeys.AddRange([
            Journey("J1", "L1", "V1a", 1, 28800), Journey("J2", "L1", "V1b", 1, 86100), Journey("J3", "L2", "V2a", 1, 29400),
            Journey("J4", "L1", "V1a", 2, 36000), Journey("J5", "L1", "V1b", 1, 29100)]);
        // The timetable takes the variant points after X1 was inserted.
        var timetable = new Vdv452Timetable(feed.VariantPoints);
        // The first key element matches every journey's TimingGroupNo of 1. No pair that involves
        // X1 has a travel time.
        timetable.TravelSeconds[(1, "S1", "S2")] = 300;
        timetable.TravelSeconds[(1, "S2", "S10")] = 600;
        timetable.TravelSeconds[(1, "S10", "S2")] = 400;
        timetable.TravelSeconds[(1, "S2", "S1")] = 300;
        timetable.TravelSeconds[(1, "S2", "S3")] = 240;
        timetable.DwellSeconds[(1, "S2")] = 60;
        feed.Timetable = timetable;
        return feed;
    }

    private static void AddPoint(Vdv452Feed feed, Vdv452Point point) => feed.Points[point.Id] = point;

    private static void AddVariant(Vdv452Feed feed, string id, string lineId, string code, int direction, params string[] points)
    {
        // Distance is 1000 per gap: V1a's three points give 2000, fixed before X1 is added.
        feed.Variants[id] = new()
        {
            Id = id, LineId = lineId, VariantCode = code, DirectionNo = direction, Name = $"{lineId} {code}",
            OriginPointId = points[0], DestinationPointId = points[^1], DestinationName = feed.Points[points[^1]].Name, Distance = 1000 * (points.Length - 1)
        };
        // Sequences start at 1 and DistanceTravelled at 0. Only the last point gets NoBoarding
        // set.
        feed.VariantPoints[id] = points.Select((point, index) => new Vdv452VariantPoint
        {
            VariantId = id, Sequence = index + 1, PointId = point, DistanceTravelled = 1000 * index, NoBoarding = index == points.Length - 1
        }).ToList();
    }

    /// <summary>
    /// Every journey points at destination 10, and only J3 has a headsign.
    /// </summary>
    private static Vdv452Journey Journey(string id, string lineId, string variantId, int dayType, int start)
        => new() { Id = id, LineId = lineId, VariantId = variantId, DayTypeNo = dayType, StartTimeSeconds = start, TimingGroupNo = 1, DestinationNo = 10, Headsign = id == "J3" ? "Park" : null };
}
