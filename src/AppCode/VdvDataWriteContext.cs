/*
 * Replaces a whole VDV 452 feed in a PostgreSQL schema and reports how many rows went into each
 * table. SaveFeedAsync opens one connection and runs a transaction. For each table, CopyAsync
 * empties it and streams the mapper's rows through a bulk copy, counting them as they are read.
 * RecordFeedVersionAsync then flags the new feed version as current before the commit, and
 * AnalyzeAsync refreshes planner statistics afterwards. GetCurrentSourceTagAsync reads back the
 * source tag of the row flagged current, and each public method disposes its own connection on
 * every exit path.
 */
using System.Diagnostics;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Mappers;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Integration.VDV.DataAccess.Domain;
using Prireto.Integration.VDV.Vdv452;
using Prireto.Integration.VDV.Domain;
using Npgsql;

using Microsoft.Extensions.Logging;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;

/// <summary>
/// Write side of the VDV data context, adding feed import and current-version lookup to the
/// inherited connection and schema handling.
/// </summary>
public class VdvDataWriteContext : VdvDataContext
{
    private readonly ILogger<VdvDataWriteContext> _logger;

    public VdvDataWriteContext(IDataContextRegistry dbContextRegistry, string connectionString, NpgsqlDataSource dataSource,  ILoggerFactory loggerFactory, string context = "") 
        : base(dbContextRegistry, connectionString, dataSource, loggerFactory, context)
    {
        _logger = loggerFactory.CreateLogger<VdvDataWriteContext>();
    }

    /// <summary>
    /// Returns one count per table, each the number of rows its mapper produced and the bulk copy
    /// consumed; on any exception no statistics are returned at all.
    /// </summary>
    public async Task<VdvImportStatistics> SaveFeedAsync(
        Vdv452Feed feed,
        VdvOperatorSettings operatorSettings,
        CancellationToken cancellationToken = default)
    {
        var statistics = new VdvImportStatistics();

        // The connection is disposed in the finally block even when beginning the transaction or
        // any copy throws.
        var connection = await GetOpenNpgsqlConnectionAsync();
        // Tables are filled in a fixed order: operators and points first, then lines, routes,
        // calendars, journeys and stop times. Every truncate and copy and the version row share one
        // transaction, so a failure or cancel partway leaves the previous feed as it was.
        try
        {
            await using var transaction = await connection.BeginTransactionAsync(cancellationToken);

            // Only the operator and line mappings take operatorSettings; every other table is
            // derived from the feed alone.
            statistics.Operators = await CopyAsync(
                connection,
                "operator",
                VdvDtoMapper.ToOperatorDtos(feed, operatorSettings),
                cancellationToken);

            statistics.Points = await CopyAsync(
                connection,
                "point",
                VdvDtoMapper.ToPointDtos(feed),
                cancellationToken);

            statistics.Lines = await CopyAsync(
                connection,
                "line",
                VdvDtoMapper.ToLineDtos(feed, operatorSettings),
                cancellationToken);

            statistics.LineVariants = await CopyAsync(
                connection,
                "line_variant",
                VdvDtoMapper.ToLineVariantDtos(feed),
                cancellationToken);

            statistics.LineVariantPoints = await CopyAsync(
                connection,
                "line_variant_point",
                VdvDtoMapper.ToLineVariantPointDtos(feed),
                cancellationToken);

            statistics.ShapePoints = await CopyAsync(
                connection,
                "shape_point",
                VdvDtoMapper.ToShapePointDtos(feed),
                cancellationToken);

            statistics.DayTypes = await CopyAsync(
                connection,
                "day_type",
                VdvDtoMapper.ToDayTypeDtos(feed),
                cancellationToken);

            statistics.CalendarDays = await CopyAsync(
                connection,
                "calendar_day",
                VdvDtoMapper.ToCalendarDayDtos(feed),
                cancellationToken);

            statistics.Destinations = await CopyAsync(
                connection,
                "destination",
                VdvDtoMapper.ToDestinationDtos(feed),
                cancellationToken);

            statistics.Transfers = await CopyAsync(
                connection,
                "transfer",
                VdvDtoMapper.ToTransferDtos(feed),
                cancellationToken);

            statistics.Journeys = await CopyAsync(
                connection,
                "journey",
                VdvDtoMapper.ToJourneyDtos(feed),
                cancellationToken);

            statistics.JourneyStopTimes = await CopyAsync(
                connection,
                "journey_stop_time",
                VdvDtoMapper.ToJourneyStopTimeDtos(feed),
                cancellationToken);

            // The version row is written after every table copy, so it can only be marked current
            // once all of its data has been loaded in the same transaction.
            await RecordFeedVersionAsync(connection, transaction, feed, cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            // ANALYZE runs after the commit, outside the transaction; if it throws, the new feed
            // is already committed but the caller receives the exception instead of the
            // statistics.
            await AnalyzeAsync(connection, cancellationToken);

            return statistics;
        }
        finally
        {
            await connection.DisposeAsync();
        }
    }

    /// <summary>
    /// Source tag of the marked-current feed.
    /// </summary>
    public async Task<string?> GetCurrentSourceTagAsync(CancellationToken cancellationToken = default)
    {
        var connection = await GetOpenNpgsqlConnectionAsync();
        try
        {
            await using var command = new NpgsqlCommand(
                $"SELECT source_tag FROM {SchemaName}.feed_version WHERE is_current LIMIT 1",
                connection);

            var result = await command.ExecuteScalarAsync(cancellationToken);
            // The cast yields null both when no row is flagged current and when the current row's
            // source_tag is NULL, because the scalar result is then null or DBNull.
            return result as string;
        }
        finally
        {
            await connection.DisposeAsync();
        }
    }

    /// <summary>
    /// Truncates one table, bulk-copies the source rows into it and returns how many rows were
    /// enumerated. The source is read lazily by the copy, so mapping work happens while rows are
    /// being written.
    /// </summary>
    private async Task<long> CopyAsync<T>(NpgsqlConnection connection, string table, IEnumerable<T> source, CancellationToken cancellationToken)
    {
        var stopWatch = Stopwatch.StartNew();
        long count = 0;

        // Each table is emptied just before it is refilled, within the import's transaction.
        await using (var truncate = new NpgsqlCommand(
                         $"TRUNCATE TABLE {SchemaName}.{table}",
                         connection))
        {
            // TRUNCATE can take a while on a large table, so allow an unlimited command timeout.
            truncate.CommandTimeout = 0;
            await truncate.ExecuteNonQueryAsync(cancellationToken);
        }

        // The count is incremented inside Rows as the builder pulls each item, so after
        // ExecuteAsync completes it equals the number of rows handed to the copy, for example 0
        // for an empty source.
        await new BulkInsertBuilder<T>(connection)
            .Schema(SchemaName)
            .Table(table)
            .DirectCopy()
            .ExecuteAsync(Rows(source), cancellationToken);

        async IAsyncEnumerable<T> Rows(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Checking cancellation per row stops a long copy at the next row rather than only
                // after the whole table has been sent.
                cancellationToken.ThrowIfCancellationRequested();
                count++;
                yield return item;
            }

            // This await only makes the method a valid async iterator; the items themselves come
            // synchronously from the source.
            await Task.CompletedTask;
        }

        stopWatch.Stop();
        // Elapsed time covers both the truncate and the copy.
        _logger.LogDebug("VDV import - [{schema}.{table}] filled with [{count}] rows in [{elapsed}] ms",
            SchemaName,
            table,
            count,
            stopWatch.ElapsedMilliseconds);

        return count;
    }

    /// <summary>
    /// Demotes the current feed_version row and inserts the new one with is_current set to true,
    /// using the caller's connection and transaction so both changes commit or roll back with the
    /// table data.
    /// </summary>
    private async Task RecordFeedVersionAsync(NpgsqlConnection connection, NpgsqlTransaction transaction, Vdv452Feed feed, CancellationToken cancellationToken)
    {
        var version = VdvDtoMapper.ToDto(feed.Version);

        // Demote the previously current feed and record the new one as current within the import's
        // transaction, so readers always see exactly one (or no) current feed. If the insert fails,
        // the previous feed stays current.
        await using (var clear = new NpgsqlCommand(
                         $"UPDATE {SchemaName}.feed_version SET is_current = false WHERE is_current",
                         connection,
                         transaction))
        {
            await clear.ExecuteNonQueryAsync(cancellationToken);
        }

        var sql = $"INSERT INTO {SchemaName}.feed_version\r\n" +
                  "  ( base_version, valid_from, schema_variant, profile, source_name, source_tag, publisher_name, exporter_version, imported_at, is_current )\r\n" +
                  "VALUES\r\n" +
                  "  ( @base_version, @valid_from, @schema_variant, @profile, @source_name, @source_tag, @publisher_name, @exporter_version, @imported_at, true )";

        await using (var insert = new NpgsqlCommand(
                         sql,
                         connection,
                         transaction))
        {
            insert.Parameters.AddWithValue("base_version", version.BaseVersion);
            // Optional version fields that are null are sent as DBNull.Value so the column is
            // stored as SQL NULL; the other fields are passed as they are.
            insert.Parameters.AddWithValue("valid_from", (object?)version.ValidFrom ?? DBNull.Value);
            insert.Parameters.AddWithValue("schema_variant", version.SchemaVariant);
            insert.Parameters.AddWithValue("profile", version.Profile);
            insert.Parameters.AddWithValue("source_name", version.SourceName);
            insert.Parameters.AddWithValue("source_tag", (object?)version.SourceTag ?? DBNull.Value);
            insert.Parameters.AddWithValue("publisher_name", (object?)version.PublisherName ?? DBNull.Value);
            insert.Parameters.AddWithValue("exporter_version", (object?)version.ExporterVersion ?? DBNull.Value);
            insert.Parameters.AddWithValue("imported_at", version.ImportedAt);

            await insert.ExecuteNonQueryAsync(cancellationToken);
        }
    }

    private async Task AnalyzeAsync(NpgsqlConnection connection, CancellationToken cancellationToken)
    {
        string[] tables = ["point", "line", "line_variant", "line_variant_point", "shape_point", "day_type", "calendar_day", "destination", "journey", "journey_stop_time", "transfer"];
        // Tables are analyzed one at a time on the same connection; a cancel stops the loop at the
        // next command, leaving the tables before it already analyzed.
        foreach (var table in tables)
        {
            await using var analyze = new NpgsqlCommand($"ANALYZE {SchemaName}.{table}", connection);
            // ANALYZE of the big tables can take long, so allow an unlimited command timeout.
            analyze.CommandTimeout = 0;
            await analyze.ExecuteNonQueryAsync(cancellationToken);
        }
    }
}
