/*
 * Stores a parsed VDV 452 feed and reads the current source tag through write contexts. Outcomes
 * are returned as Response values rather than thrown. Operator settings are fetched once in the
 * constructor and passed to every feed save. Each call opens its own write context and disposes it
 * before the response is returned.
 */
using Prireto.Common.Core;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Integration.VDV.DataAccess.Domain;
using Prireto.Integration.VDV.DataAccess.Interfaces;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Interfaces;
using Prireto.Integration.VDV.Domain;
using Prireto.Integration.VDV.Interfaces;
using Prireto.Integration.VDV.Vdv452;
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Diagnostics;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;

/// <summary>
/// Implementation of static data write services for VDV.
/// </summary>
public class VdvStaticDataWriteServices : DataAccessServicesBase, IVdvStaticDataWriteServices
{
	private readonly ILogger<VdvStaticDataWriteServices> _logger;
	private readonly VdvOperatorSettings _operatorSettings;
	private readonly IVdvDataWriteContextFactory _dataWriteContextFactory;

	public VdvStaticDataWriteServices(IVdvDataWriteContextFactory dataWriteContextFactory,
		IVdvOperatorSettingsProvider operatorSettingsProvider,
		ILoggerFactory loggerFactory)
		: base(loggerFactory)
	{
		_dataWriteContextFactory = dataWriteContextFactory;
		// Settings are read once at construction, so later changes in the provider are not seen by
		// this instance.
		_operatorSettings = operatorSettingsProvider.Get();
		_logger = loggerFactory.CreateLogger<VdvStaticDataWriteServices>();
	}

	#region Data storage

	public async Task<Response<VdvImportStatistics>> SaveFeedAsync(Vdv452Feed feed, CancellationToken cancellationToken = default)
	{
		try
		{
			Stopwatch stopWatch = Stopwatch.StartNew();
			await using (VdvDataWriteContext repo = _dataWriteContextFactory.Create(nameof(SaveFeedAsync)))
			{
				// The context receives the cached operator settings together with the feed and
				// returns the import statistics that are logged and wrapped below.
				VdvImportStatistics statistics = await repo.SaveFeedAsync(feed, _operatorSettings, cancellationToken);
				stopWatch.Stop();

				_logger.LogDebug("SaveFeedAsync finished in [{elapsed}] ms - {statistics}", stopWatch.ElapsedMilliseconds, statistics);

				return Response<VdvImportStatistics>.Success(statistics);
			}
		}
		catch (OperationCanceledException)
		{
			_logger.LogWarning("SaveFeedAsync was cancelled");
			// Cancellation becomes a warning that carries a new, empty statistics object, so
			// callers still receive non-null data in this branch.
			return Response<VdvImportStatistics>.Warning(new VdvImportStatistics(), "SaveFeedAsync was cancelled", nameof(SaveFeedAsync));
		}
		catch (PostgresException ex) when (ex.SqlState == PostgresErrorCodes.DeadlockDetected)
		{
			_logger.LogWarning("Deadlock on SaveFeedAsync.");
			return Response<VdvImportStatistics>.Error($"Deadlock on {nameof(SaveFeedAsync)}.", nameof(SaveFeedAsync));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error on SaveFeedAsync with exception: [{exceptionMessage}]", ex.Message);
			// The exception message is embedded in the response text, and the full exception goes
			// to the error log.
			return Response<VdvImportStatistics>.Error($"Error on {nameof(SaveFeedAsync)} with exception: [{ex.Message}]", nameof(SaveFeedAsync));
		}
	}

	public async Task<Response<string?>> GetCurrentSourceTagAsync(CancellationToken cancellationToken = default)
	{
		try
		{
			// This method's single catch also catches cancellation, which is logged as a warning
			// and returned as an error.
			await using VdvDataWriteContext repo = _dataWriteContextFactory.Create(nameof(GetCurrentSourceTagAsync));
			string? tag = await repo.GetCurrentSourceTagAsync(cancellationToken);
			// A null tag is still a success; only an exception produces an error response.
			return Response<string?>.Success(tag);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Could not read the current VDV source tag: [{exceptionMessage}]", ex.Message);
			return Response<string?>.Error($"Could not read the current VDV source tag: [{ex.Message}]", nameof(GetCurrentSourceTagAsync));
		}
	}

	#endregion
}
