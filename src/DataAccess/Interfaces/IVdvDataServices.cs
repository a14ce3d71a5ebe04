using Prireto.Common.Core;
using Prireto.Common.Core.Model.Pagination;
using Prireto.Integration.VDV.Domain;
using Prireto.Integration.VDV.Domain.API;
using Prireto.Integration.VDV.Vdv452;

namespace Prireto.Integration.VDV.DataAccess.Interfaces;

/// <summary>
/// Read queries on the imported feed. Every query can be scoped to an operator.
/// </summary>
public interface IVdvDataReadServices
{
    Task<Route?> LoadRouteByIdAsync(string routeId, bool includeVariants = true, string? operatorId = null, CancellationToken cancellationToken = default);
    /// <summary>A stop with the lines that call at it; with an operator, null when none of its lines calls there.</summary>
    Task<Stop?> LoadStopByIdAsync(string stopId, bool includeRoutes = true, string? operatorId = null, CancellationToken cancellationToken = default);
    /// <summary>All stops; with an operator, only the stops on its lines.</summary>
    Task<IList<Stop>> LoadStopsAsync(string? operatorId = null, CancellationToken cancellationToken = default);
    /// <summary>One page of the stops, filtered and sorted on white-listed fields.</summary>
    Task<PagedResult<Stop>> LoadStopsAsync(DynamicFilterParams filterParams, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<RouteShape>> LoadRouteShapesAsync(IList<string>? routeIds = null, IList<string>? variantIds = null, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<ShapeJourneyStop?> LoadShapeJourneyStopAsync(string journeyId, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<MonitoredStopVisit>> LoadStopMonitoringAsync(string stopId, DateOnly operatingDay, int fromSeconds, int windowSeconds, string? routeId = null, int limit = 50, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<ConnectionRoute>> LoadConnectionRoutesAsync(string stopId, DateOnly operatingDay, int arrivalSeconds, int windowSeconds, string? excludeRouteId = null, int limit = 50, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<Route>> LoadRoutesAsync(bool includeVariants = false, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<RouteDestination>> LoadRouteDestinationsAsync(string routeId, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<TripStopInfo>> LoadTripStopInfoAsync(string journeyId, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<RouteStop>> LoadTripStopInfoByRouteAsync(string routeId, string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IList<RouteStop>> LoadTripStopInfoByAllRouteAsync(string? operatorId = null, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<int>> LoadActiveDayTypesAsync(DateOnly operatingDay, CancellationToken cancellationToken = default);
    Task<string?> LoadPrimaryOperatorIdAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Creation and removal of the VDV schema and its data.
/// </summary>
public interface IVdvDataManagementServices
{
    /// <summary>The schema that holds the VDV tables.</summary>
    string SchemaName { get; }
    /// <summary>Creates the schema and runs the embedded scripts; safe to run again.</summary>
    void CreateAllStructures();
    /// <summary>Drops the schema with all it holds.</summary>
    void RemoveAllStructures();
    /// <summary>Empties every table of the schema and keeps the tables.</summary>
    void RemoveAllData();
}

/// <summary>
/// Import of a parsed VDV 452 feed.
/// </summary>
public interface IVdvStaticDataWriteServices
{
    /// <summary>Replaces the stored feed with this one and marks its version current.</summary>
    Task<Response<VdvImportStatistics>> SaveFeedAsync(Vdv452Feed feed, CancellationToken cancellationToken = default);
    /// <summary>Source tag of the current feed, null when none is stored.</summary>
    Task<Response<string?>> GetCurrentSourceTagAsync(CancellationToken cancellationToken = default);
}
