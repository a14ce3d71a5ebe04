/*
 * Converts a parsed VDV 452 feed, its feed version and the operator settings into the row objects
 * stored by the data context. Every collection method is a lazy iterator, so no work happens until
 * the result is enumerated, and each new enumeration starts again with an empty duplicate set.
 * Most methods keep only the first row seen for a given key, and that key matches the primary key
 * set in the table's mapping class. When the feed leaves a value out, the operator settings supply
 * the operator id, URL, time zone and default route type.
 */
using System;
using System.Collections.Generic;
using Prireto.Integration.VDV.DataAccess.Domain;
using Prireto.Integration.VDV.Vdv452;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappers;

public static class VdvDtoMapper
{
    /// <summary>
    /// The new version row is always flagged as current. SchemaVariant is stored as its text form
    /// and Profile as a number.
    /// </summary>
    public static FeedVersionDto ToDto(this Prireto.Integration.VDV.Entities.VdvFeedVersion version)
        => new FeedVersionDto
        {
            BaseVersion = version.BaseVersion,
            ValidFrom = version.ValidFrom,
            SchemaVariant = version.SchemaVariant.ToString(),
            Profile = (int)version.Profile,
            SourceName = version.SourceName,
            SourceTag = version.SourceTag,
            PublisherName = version.PublisherName,
            ExporterVersion = version.ExporterVersion,
            ImportedAt = DateTime.SpecifyKind(version.ImportedAt, DateTimeKind.Unspecified),
            IsCurrent = true
        };

    public static IEnumerable<OperatorDto> ToOperatorDtos(this Vdv452Feed feed, Prireto.Integration.VDV.Domain.VdvOperatorSettings settings)
    {
        // Codes compare by exact case, as operator.id and line.operator_id do: "ab" and "AB" are two
        // operators; a repeated code yields the first seen.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // The URL and time zone from the settings go onto every operator, including those read
        // from the feed; the configured operator is the only one that has no OperatorNo.
        foreach (var vdvOperator in feed.Operators)
        {
            if (seen.Add(vdvOperator.Code))
                yield return new OperatorDto { Id = vdvOperator.Code, OperatorNo = vdvOperator.No, Name = vdvOperator.Name, Url = settings.OperatorUrl, Timezone = settings.TimeZoneInfo };
        }

        // The configured operator is added last and only if no feed operator already has that id.
        if (!string.IsNullOrWhiteSpace(settings.OperatorId) && seen.Add(settings.OperatorId))
            yield return new OperatorDto { Id = settings.OperatorId, Name = settings.OperatorName, Url = settings.OperatorUrl, Timezone = settings.TimeZoneInfo };
    }

    /// <summary>
    /// Points are copied one to one, with no duplicate check.
    /// </summary>
    public static IEnumerable<PointDto> ToPointDtos(this Vdv452Feed feed)
    {
        foreach (var point in feed.Points.Values)
        {
            yield return new PointDto
            {
                Id = point.Id,
                PointTypeNo = point.PointTypeNo,
                PointNo = point.PointNo,
                Name = point.Name,
                ShortName = point.ShortName,
                RefPointId = point.RefPointNo?.ToString(),
                RefPointName = point.RefPointName,
                PlatformName = point.PlatformName,
                GlobalId = point.GlobalId,
                ZoneNo = point.ZoneNo,
                Latitude = point.Latitude,
                Longitude = point.Longitude,
                IsBoardable = point.IsBoardable
            };
        }
    }

    /// <summary>
    /// Lines are copied one to one. Their operator ids resolve against the rows that ToOperatorDtos
    /// produces.
    /// </summary>
    public static IEnumerable<LineDto> ToLineDtos(this Vdv452Feed feed, Prireto.Integration.VDV.Domain.VdvOperatorSettings settings)
    {
        foreach (var line in feed.Lines.Values)
        {
            yield return new LineDto
            {
                Id = line.Id,
                ShortName = line.ShortName,
                LongName = line.DisplayName,
                RouteType = line.RouteType ?? settings.DefaultRouteType,
                OperatorId = string.IsNullOrWhiteSpace(line.OperatorCode) ? NullIfEmpty(settings.OperatorId) : line.OperatorCode,
                GlobalId = line.GlobalId
            };
        }
    }

    public static IEnumerable<LineVariantDto> ToLineVariantDtos(this Vdv452Feed feed)
    {
        foreach (var sourceVariant in feed.Variants.Values)
        {
            yield return new LineVariantDto
            {
                Id = sourceVariant.Id,
                LineId = sourceVariant.LineId,
                LineNo = sourceVariant.LineNo,
                VariantCode = sourceVariant.VariantCode,
                Name = sourceVariant.Name,
                DirectionNo = sourceVariant.DirectionNo,
                OriginPointId = sourceVariant.OriginPointId,
                OriginName = sourceVariant.OriginName,
                DestinationPointId = sourceVariant.DestinationPointId,
                DestinationName = sourceVariant.DestinationName,
                Distance = sourceVariant.Distance
            };
        }
    }

    /// <summary>
    /// Point groups are keyed by variant id, and each row takes its LineId from the matching
    /// variant.
    /// </summary>
    public static IEnumerable<LineVariantPointDto> ToLineVariantPointDtos(this Vdv452Feed feed)
    {
        foreach (var variantPoints in feed.VariantPoints)
        {
            // A group whose key has no variant is dropped whole, because the LineId it needs would
            // be missing.
            if (!feed.Variants.TryGetValue(variantPoints.Key, out var variant))
                continue;

            // int.MinValue as the starting value lets the first point of each group through.
            var lastSequence = int.MinValue;

            foreach (var variantPoint in variantPoints.Value)
            {
                // Only a repeat directly after the same sequence is skipped, and the first of the
                // run is kept: sequences 1, 1, 2 give rows 1 and 2.
                if (variantPoint.Sequence == lastSequence)
                    continue;

                lastSequence = variantPoint.Sequence;

                yield return new LineVariantPointDto
                {
                    VariantId = variantPoint.VariantId,
                    Sequence = variantPoint.Sequence,
                    PointId = variantPoint.PointId,
                    LineId = variant.LineId,
                    DestinationNo = variantPoint.DestinationNo,
                    ZoneNo = variantPoint.ZoneNo,
                    NoBoarding = variantPoint.NoBoarding,
                    NoAlighting = variantPoint.NoAlighting,
                    DistanceTravelled = variantPoint.DistanceTravelled
                };
            }
        }
    }

    /// <summary>
    /// Shape points are copied one to one from the feed's enumeration, with no duplicate check.
    /// </summary>
    public static IEnumerable<ShapePointDto> ToShapePointDtos(this Vdv452Feed feed)
    {
        foreach (var shapePoint in feed.EnumerateShapePoints())
        {
            yield return new ShapePointDto
            {
                ShapeId = shapePoint.ShapeId,
                Sequence = shapePoint.Sequence,
                Latitude = shapePoint.Latitude,
                Longitude = shapePoint.Longitude,
                DistanceTravelled = shapePoint.DistanceTravelled
            };
        }
    }

    /// <summary>
    /// When a day type number repeats, the first text seen for it is the one kept.
    /// </summary>
    public static IEnumerable<DayTypeDto> ToDayTypeDtos(this Vdv452Feed feed)
    {
        var seen = new HashSet<int>();

        foreach (var dayType in feed.DayTypes)
        {
            if (seen.Add(dayType.No))
                yield return new DayTypeDto { DayTypeNo = dayType.No, Name = dayType.Text };
        }
    }

    /// <summary>
    /// One date may carry several day types, so duplicates are checked on the date and day type
    /// pair, the same pair CalendarDayDtoMap uses as its key.
    /// </summary>
    public static IEnumerable<CalendarDayDto> ToCalendarDayDtos(this Vdv452Feed feed)
    {
        var seen = new HashSet<(DateOnly Day, int DayType)>();

        foreach (var day in feed.CalendarDays)
        {
            if (seen.Add((day.OperatingDay, day.DayTypeNo)))
                yield return new CalendarDayDto { OperatingDay = day.OperatingDay, DayTypeNo = day.DayTypeNo, Name = day.Text };
        }
    }

    /// <summary>
    /// The first text and side text seen for each destination number are kept.
    /// </summary>
    public static IEnumerable<DestinationDto> ToDestinationDtos(this Vdv452Feed feed)
    {
        var seen = new HashSet<long>();

        foreach (var destination in feed.Destinations)
        {
            if (seen.Add(destination.No))
                yield return new DestinationDto { DestinationNo = destination.No, Text = destination.Text, SideText = destination.SideText };
        }
    }

    public static IEnumerable<JourneyDto> ToJourneyDtos(this Vdv452Feed feed)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var journey in feed.Journeys)
        {
            // Only the first journey with a given id is mapped, which matches the single-column
            // key on the journey table.
            if (!seen.Add(journey.Id))
                continue;

            // With no timetable, or no duration for the journey, the duration is 0 and EndTime
            // equals StartTime. For example, a start of 28800 with a duration of 1500 gives an
            // EndTime of 30300.
            var duration = feed.Timetable?.GetDuration(journey) ?? 0;

            yield return new JourneyDto
            {
                Id = journey.Id,
                LineId = journey.LineId,
                VariantId = journey.VariantId,
                DayTypeNo = journey.DayTypeNo,
                StartTime = journey.StartTimeSeconds,
                EndTime = journey.StartTimeSeconds + duration,
                TimingGroupNo = journey.TimingGroupNo,
                JourneyTypeNo = journey.JourneyTypeNo,
                BlockNo = journey.BlockNo,
                DestinationNo = journey.DestinationNo,
                Headsign = journey.Headsign,
                ExternalName = journey.ExternalName
            };
        }
    }

    /// <summary>
    /// Without a timetable no stop times are produced at all, although the journeys themselves are
    /// still mapped.
    /// </summary>
    public static IEnumerable<JourneyStopTimeDto> ToJourneyStopTimeDtos(this Vdv452Feed feed)
    {
        if (feed.Timetable is null)
            yield break;

        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var journey in feed.Journeys)
        {
            // Journeys are skipped here by the same rule as in ToJourneyDtos, so stop times are
            // produced for exactly the journey rows that were kept.
            if (!seen.Add(journey.Id))
                continue;

            // The same scheme as for variant points: a stop whose sequence equals the one just
            // before it is dropped, and the first of the run is kept.
            var lastSequence = int.MinValue;

            foreach (var stopTime in feed.Timetable.EnumerateStopTimes(journey))
            {
                if (stopTime.Sequence == lastSequence)
                    continue;

                lastSequence = stopTime.Sequence;

                yield return new JourneyStopTimeDto
                {
                    JourneyId = journey.Id,
                    Sequence = stopTime.Sequence,
                    PointId = stopTime.PointId,
                    LineId = journey.LineId,
                    DayTypeNo = journey.DayTypeNo,
                    ArrivalTime = stopTime.ArrivalSeconds,
                    DepartureTime = stopTime.DepartureSeconds,
                    DistanceTravelled = stopTime.DistanceTravelled,
                    NoBoarding = stopTime.NoBoarding,
                    NoAlighting = stopTime.NoAlighting
                };
            }
        }
    }

    /// <summary>
    /// When a transfer number repeats, the first transfer seen for it is the one kept.
    /// </summary>
    public static IEnumerable<TransferDto> ToTransferDtos(this Vdv452Feed feed)
    {
        var seen = new HashSet<long>();

        foreach (var transfer in feed.Transfers)
        {
            if (seen.Add(transfer.No))
            {
                yield return new TransferDto
                {
                    TransferNo = transfer.No,
                    Name = transfer.Name,
                    FromPointId = transfer.FromPointId,
                    ToPointId = transfer.ToPointId,
                    MinimumTransferSeconds = transfer.MinimumTransferSeconds,
                    MaximumTransferSeconds = transfer.MaximumTransferSeconds
                };
            }
        }
    }

    /// <summary>
    /// Whitespace-only input counts as empty too, so "  " becomes null.
    /// </summary>
    private static string NullIfEmpty(string value)
        => string.IsNullOrWhiteSpace(value) ? null : value;
}
