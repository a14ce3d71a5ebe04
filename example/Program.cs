// The library's example: the caller's part. It creates the structures, imports a small feed built
// here, and prints what the read services answer.
using Microsoft.Extensions.Logging;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;
using Prireto.Integration.VDV.Domain;
using Prireto.Integration.VDV.Entities;
using Prireto.Integration.VDV.Interfaces;
using Prireto.Integration.VDV.Vdv452;

// Only warnings and errors reach the console, so the output is mostly the program's own lines.
using var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning));
// One Caller object fills the connection string, operator settings and registry roles, so the same
// instance is passed once for each role.
var caller = new Caller();
var readFactory = new VdvDataReadContextFactory(caller, caller, loggerFactory);
var management = new VdvDataManagementServices(readFactory, loggerFactory);
var writer = new VdvStaticDataWriteServices(new VdvDataWriteContextFactory(caller, caller, loggerFactory), caller, loggerFactory);
var reader = new VdvDataReadServices(readFactory, loggerFactory);

// The schema and tables are created before the import, since the save writes into them.
management.CreateAllStructures();

var today = DateOnly.FromDateTime(DateTime.Now);
// The source tag carries today's date as yyyyMMdd, and GetCurrentSourceTagAsync reports it back
// after the save.
var feed = new Vdv452Feed { Version = new VdvFeedVersion { BaseVersion = 1, ValidFrom = today, SourceName = "example", SourceTag = $"example-{today:yyyyMMdd}", ImportedAt = DateTime.Now } };
feed.Operators.Add(new("DEMO", 1, "Demo Transit"));
string[] names = ["Central Station", "Market Square", "Town Hall", "Harbour"];
for (var i = 0; i < names.Length; i++)
    feed.Points[$"P{i + 1}"] = new Vdv452Point { Id = $"P{i + 1}", PointTypeNo = 1, PointNo = i + 1, Name = names[i], Latitude = 50 + i / 100.0, Longitude = 8 + i / 100.0 };
feed.Lines["L1"] = new Vdv452Line { Id = "L1", ShortName = "1", DisplayName = "Central Station - Harbour", OperatorCode = "DEMO" };
feed.Lines["L2"] = new Vdv452Line { Id = "L2", ShortName = "2", DisplayName = "Market Square - Town Hall", OperatorCode = "DEMO" };
AddVariant("V1", "L1", "P1", "P2", "P4");
AddVariant("V2", "L2", "P2", "P3");
feed.DayTypes.Add(new(1, "Daily"));
feed.CalendarDays.Add(new(today, 1, "Today"));
// The timetable stores the feed's own VariantPoints dictionary, not a copy, so it sees every
// variant added to the feed.
var timetable = new Vdv452Timetable(feed.VariantPoints);
// Keys are timing group, from point, to point; a pair left out counts as 0 travel seconds.
timetable.TravelSeconds[(1, "P1", "P2")] = 300;
timetable.TravelSeconds[(1, "P2", "P4")] = 420;
timetable.TravelSeconds[(1, "P2", "P3")] = 240;
// Only Market Square has a dwell, so departure there is 30 seconds after arrival and equals
// arrival everywhere else.
timetable.DwellSeconds[(1, "P2")] = 30;
feed.Timetable = timetable;
// A journey of each line every quarter of an hour, all day.
for (var start = 0; start < 86400; start += 900)
{
    // The id holds the start in minutes, so the 28800-second start is L1-480, read back at the
    // end; the loop adds 96 journeys per line.
    feed.Journeys.Add(new Vdv452Journey { Id = $"L1-{start / 60}", LineId = "L1", VariantId = "V1", DayTypeNo = 1, StartTimeSeconds = start, TimingGroupNo = 1, Headsign = "Harbour" });
    feed.Journeys.Add(new Vdv452Journey { Id = $"L2-{start / 60}", LineId = "L2", VariantId = "V2", DayTypeNo = 1, StartTimeSeconds = start + 420, TimingGroupNo = 1, Headsign = "Town Hall" });
}

var saved = await writer.SaveFeedAsync(feed);
Console.WriteLine($"Import: {saved.Status} {saved.Value}");
Console.WriteLine($"Current source tag: {(await writer.GetCurrentSourceTagAsync()).Value}");

foreach (var route in await reader.LoadRoutesAsync(includeVariants: true))
    Console.WriteLine($"Route {route.RouteShortName} ({route.RouteId}): {route.RouteLongName}, {route.Variants.Count} variant(s)");

// An unknown stop gives null, so the print uses null-conditional access and falls back to an empty
// route list.
var stop = await reader.LoadStopByIdAsync("P2");
Console.WriteLine($"Stop {stop?.StopName}: routes {string.Join(", ", stop?.Routes.Select(route => route.RouteShortName) ?? [])}");

// Seconds since local midnight; the query asks for up to five departures within the next 7200
// seconds.
var now = (int)DateTime.Now.TimeOfDay.TotalSeconds;
Console.WriteLine($"Departures at {stop?.StopName} in the next two hours:");
foreach (var visit in await reader.LoadStopMonitoringAsync("P2", today, now, 7200, limit: 5))
    Console.WriteLine($"  {visit.MonitoredVehicleJourney.MonitoredCall.AimedDepartureTime:HH:mm} line {visit.MonitoredVehicleJourney.PublishedRouteName} to {visit.MonitoredVehicleJourney.DestinationName}");

Console.WriteLine("Journey L1-480:");
// Walked through the timetable above, this journey gives P1 at 08:00:00, P2 arriving 08:05:00 and
// leaving 08:05:30, and Harbour at 08:12:30.
foreach (var call in await reader.LoadTripStopInfoAsync("L1-480"))
    Console.WriteLine($"  {call.StopSequence}. {call.StopName} arr {call.ArrivalTime} dep {call.DepartureTime}");

// Sequences start at 1, and origin and destination come from the first and last point, so an empty
// point list throws an IndexOutOfRangeException.
void AddVariant(string id, string lineId, params string[] points)
{
    feed.Variants[id] = new Vdv452Variant { Id = id, LineId = lineId, VariantCode = "1", DirectionNo = 1, OriginPointId = points[0], DestinationPointId = points[^1] };
    feed.VariantPoints[id] = points.Select((point, index) => new Vdv452VariantPoint { VariantId = id, Sequence = index + 1, PointId = point }).ToList();
}

/// <summary>What a caller hands in: the connection string, the operator settings and the registry.</summary>
internal class Caller : IConnectionStringProvider, IVdvOperatorSettingsProvider, IDataContextRegistry
{
    public string GetConnectionString()
        => Environment.GetEnvironmentVariable("VDV_CONNECTION_STRING") ?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

    public VdvOperatorSettings Get() => new() { OperatorId = "DEMO", OperatorName = "Demo Transit", TimeZoneInfo = "Europe/Berlin", DefaultRouteType = 3 };
}
