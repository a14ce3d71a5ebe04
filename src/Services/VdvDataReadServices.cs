/*
 * Exposes VDV queries for routes, stops, shapes, stop monitoring, connections, trip stop calls,
 * day types and the primary operator. Each one creates a fresh VdvDataReadContext through the read
 * factory, passing its own method name, awaits the single matching context method and disposes the
 * context with await using. Most methods time the query and log counts and elapsed milliseconds at
 * debug level; the day-type and primary-operator lookups skip timing and logging. Calls share only
 * the injected factory and logger, and exceptions from the context reach the caller unchanged.
 */
using Prireto.Common.Core.Model.Pagination;
using Prireto.Common.DataAccess.PostgreSQL;
using Prireto.Integration.VDV.DataAccess.Interfaces;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode;
using Prireto.Integration.VDV.DataAccess.PostgreSQL.Interfaces;
using Prireto.Integration.VDV.Domain.API;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.Services;

/// <summary>
/// Implementation of data read services for VDV.
/// </summary>
public class VdvDataReadServices : DataAccessServicesBase, IVdvDataReadServices
{
	private readonly ILogger<VdvDataReadServices> _logger;
	/// <summary>
	/// Used once per call; no context outlives the method that created it.
	/// </summary>
	private readonly IVdvDataReadContextFactory _dataReadContextFactory;

	public VdvDataReadServices(IVdvDataReadContextFactory dataReadContextFactory,
		ILoggerFactory loggerFactory)
		: base(loggerFactory)
	{
		_dataReadContextFactory = dataReadContextFactory;
		_logger = loggerFactory.CreateLogger<VdvDataReadServices>();
	}

	#region Data retrieval

	/// <summary>
	/// includeVariants defaults to true here, unlike LoadRoutesAsync. A null route from the context
	/// is returned as is, and the debug line is written either way.
	/// </summary>
	public async Task<Route?> LoadRouteByIdAsync(string routeId, bool includeVariants = true, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		// The stopwatch starts before the context is created, so the elapsed time covers opening
		// the context and the query. It stops before disposal, so disposal is not counted.
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadRouteByIdAsync)))
		{
			Route? route = await repo.LoadRouteByIdAsync(routeId, includeVariants, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadRouteByIdAsync [{routeId}] in [{elapsed}] ms", routeId, stopWatch.ElapsedMilliseconds);

			return route;
		}
	}

	/// <inheritdoc />
	public async Task<Stop?> LoadStopByIdAsync(string stopId, bool includeRoutes = true, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadStopByIdAsync)))
		{
			Stop? stop = await repo.LoadStopByIdAsync(stopId, includeRoutes, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadStopByIdAsync [{stopId}] in [{elapsed}] ms", stopId, stopWatch.ElapsedMilliseconds);

			return stop;
		}
	}

	/// <inheritdoc />
	public async Task<IList<Stop>> LoadStopsAsync(string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadStopsAsync)))
		{
			IList<Stop> stops = await repo.LoadStopsAsync(operatorId, cancellationToken);
			stopWatch.Stop();

			// The count logged here is the number of stops returned for the given operator filter,
			// or for no filter when operatorId is null.
			_logger.LogDebug("LoadStopsAsync returned [{count}] stops in [{elapsed}] ms", stops.Count, stopWatch.ElapsedMilliseconds);

			return stops;
		}
	}

	/// <inheritdoc cref="IVdvDataReadServices.LoadStopsAsync(Common.Core.Model.Pagination.DynamicFilterParams, string?, CancellationToken)" />
	public async Task<PagedResult<Stop>> LoadStopsAsync(
		DynamicFilterParams filterParams,
		string? operatorId = null,
		CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		// This overload passes the same name as the unpaged LoadStopsAsync, so both kinds of
		// context carry the name "LoadStopsAsync".
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadStopsAsync)))
		{
			PagedResult<Stop> result = await repo.LoadStopsAsync(filterParams, operatorId, cancellationToken);
			stopWatch.Stop();

			// Logs the requested page beside the items on that page and the overall total. For
			// example, page 2 with 25 items out of 130 is logged as page [2] returned [25] of
			// [130].
			_logger.LogDebug("LoadStopsAsync page [{page}] returned [{count}] of [{total}] stops in [{elapsed}] ms",
				result.PageNumber, result.Items.Count, result.TotalCount, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// Null id lists and a null operator are passed through; how they narrow the shapes is decided
	/// by the context.
	/// </summary>
	public async Task<IList<RouteShape>> LoadRouteShapesAsync(IList<string>? routeIds = null, IList<string>? variantIds = null, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadRouteShapesAsync)))
		{
			IList<RouteShape> result = await repo.LoadRouteShapesAsync(routeIds, variantIds, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadRouteShapesAsync returned [{count}] shapes in [{elapsed}] ms", result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// A null ShapeJourneyStop from the context is returned without change.
	/// </summary>
	public async Task<ShapeJourneyStop?> LoadShapeJourneyStopAsync(string journeyId, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadShapeJourneyStopAsync)))
		{
			ShapeJourneyStop? result = await repo.LoadShapeJourneyStopAsync(journeyId, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadShapeJourneyStopAsync [{journeyId}] in [{elapsed}] ms", journeyId, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// The time window, optional route filter and limit, which defaults to 50, are not checked
	/// here. They go to the context unchanged with the operating day.
	/// </summary>
	public async Task<IList<MonitoredStopVisit>> LoadStopMonitoringAsync(string stopId, DateOnly operatingDay, int fromSeconds, int windowSeconds, string? routeId = null, int limit = 50, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadStopMonitoringAsync)))
		{
			IList<MonitoredStopVisit> result = await repo.LoadStopMonitoringAsync(stopId, operatingDay, fromSeconds, windowSeconds, routeId, limit, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadStopMonitoringAsync [{stopId}] on [{day}] returned [{count}] visits in [{elapsed}] ms",
				stopId, operatingDay, result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// excludeRouteId and limit, which defaults to 50, go to the context unchanged; any filtering
	/// by them happens there.
	/// </summary>
	public async Task<IList<ConnectionRoute>> LoadConnectionRoutesAsync(string stopId, DateOnly operatingDay, int arrivalSeconds, int windowSeconds, string? excludeRouteId = null, int limit = 50, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadConnectionRoutesAsync)))
		{
			IList<ConnectionRoute> result = await repo.LoadConnectionRoutesAsync(stopId, operatingDay, arrivalSeconds, windowSeconds, excludeRouteId, limit, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadConnectionRoutesAsync [{stopId}] returned [{count}] connections in [{elapsed}] ms", stopId, result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// includeVariants defaults to false here, whereas the single-route lookup defaults to true.
	/// </summary>
	public async Task<IList<Route>> LoadRoutesAsync(bool includeVariants = false, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadRoutesAsync)))
		{
			IList<Route> result = await repo.LoadRoutesAsync(includeVariants, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadRoutesAsync returned [{count}] routes in [{elapsed}] ms", result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	public async Task<IList<RouteDestination>> LoadRouteDestinationsAsync(string routeId, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadRouteDestinationsAsync)))
		{
			IList<RouteDestination> result = await repo.LoadRouteDestinationsAsync(routeId, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadRouteDestinationsAsync [{routeId}] returned [{count}] destinations in [{elapsed}] ms", routeId, result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	public async Task<IList<TripStopInfo>> LoadTripStopInfoAsync(string journeyId, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadTripStopInfoAsync)))
		{
			IList<TripStopInfo> result = await repo.LoadTripStopInfoAsync(journeyId, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadTripStopInfoAsync [{journeyId}] returned [{count}] calls in [{elapsed}] ms", journeyId, result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// Returns RouteStop items, not the TripStopInfo items of LoadTripStopInfoAsync, even though
	/// the name is similar.
	/// </summary>
	public async Task<IList<RouteStop>> LoadTripStopInfoByRouteAsync(string routeId, string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadTripStopInfoByRouteAsync)))
		{
			IList<RouteStop> result = await repo.LoadTripStopInfoByRouteAsync(routeId, operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadTripStopInfoByRouteAsync [{routeId}] returned [{count}] stops in [{elapsed}] ms", routeId, result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	/// <summary>
	/// Covers all routes in one call; the only filter is the optional operator.
	/// </summary>
	public async Task<IList<RouteStop>> LoadTripStopInfoByAllRouteAsync(string? operatorId = null, CancellationToken cancellationToken = default)
	{
		Stopwatch stopWatch = Stopwatch.StartNew();
		await using (VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadTripStopInfoByAllRouteAsync)))
		{
			IList<RouteStop> result = await repo.LoadTripStopInfoByAllRouteAsync(operatorId, cancellationToken);
			stopWatch.Stop();

			_logger.LogDebug("LoadTripStopInfoByAllRouteAsync returned [{count}] stops in [{elapsed}] ms", result.Count, stopWatch.ElapsedMilliseconds);

			return result;
		}
	}

	public async Task<IReadOnlyList<int>> LoadActiveDayTypesAsync(DateOnly operatingDay, CancellationToken cancellationToken = default)
	{
		// The using declaration disposes the context when the method ends, after the awaited query
		// completes. This method does no timing or logging.
		await using VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadActiveDayTypesAsync));
		return await repo.LoadActiveDayTypesAsync(operatingDay, cancellationToken);
	}

	/// <summary>
	/// Unlike the other queries, this takes no operatorId, because it asks the context for the
	/// operator id itself.
	/// </summary>
	public async Task<string?> LoadPrimaryOperatorIdAsync(CancellationToken cancellationToken = default)
	{
		await using VdvDataReadContext repo = _dataReadContextFactory.Create(nameof(LoadPrimaryOperatorIdAsync));
		return await repo.LoadPrimaryOperatorIdAsync(cancellationToken);
	}

	#endregion
}
