/*
 * Reads transit data from a PostgreSQL schema (lines and their variants, stops, route shapes,
 * journey calls, stop departures, connections and calendar day types) and maps the rows onto API
 * model objects. Most public methods open their own connection through the base context. They
 * build SQL qualified with SchemaName, narrow it with an optional operator id parameter, and read
 * columns by ordinal through the null-tolerant ReadString, ReadInt32 and ReadDouble helpers.
 * Methods that need two result sets run them one after the other on the same connection, closing
 * the first reader before the second command starts. The paged stop list builds its WHERE and
 * ORDER BY only from the white-listed column maps, binds every value as a parameter, and counts
 * the rows before reading the page. Times stored as seconds after midnight of the operating day
 * are turned into DateTime, TimeOnly or TimeSpan values by small static helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Prireto.Common.Core.Model.Pagination;
using Prireto.Common.DataAccess.Interfaces;
using Prireto.Integration.VDV.Domain.API;
using Prireto.Integration.VDV.Utils;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Prireto.Integration.VDV.DataAccess.PostgreSQL.AppCode
{
  /// <summary>
  /// VDV data access implemented as plain SQL over PostgreSQL. All table and function references are
  /// qualified with the schema name of the base context. Every query can be scoped with an
  /// <c>operator_id</c>: these methods accept it when present.
  /// </summary>
  public class VdvDataReadContext : VdvDataContext
  {
    /// <summary>
    /// Both stop list queries share this column list, and its order is the ordinal order that
    /// ReadStop expects, so a column added or moved here must be matched there.
    /// </summary>
    private const string StopColumnsSql      = "SELECT s.stop_id, s.stop_code, s.stop_name, s.platform_code, s.stop_lat, s.stop_lon, s.zone_id, s.global_id, s.parent_station, s.parent_station_name";
    /// <summary>
    /// Cuts everything up to and including the first underscore: for "abc_123" position returns 4,
    /// so the substring starts at 5 and yields "123". Without an underscore position returns 0 and
    /// the whole id is kept.
    /// </summary>
    private const string StopPublicIdSql     = "substring( s.stop_id from position( '_' in s.stop_id ) + 1 )";
    /// <summary>
    /// Example: "9" (length 1) sorts before "10" (length 2), where plain text order would put "10"
    /// first. This is also the tail of every paged order, and it may hold only plain expressions
    /// separated by commas, because the sort builder splits on commas.
    /// </summary>
    private const string StopDefaultOrderSql = "length( s.stop_id ), s.stop_id";

    // Stop search/sort columns in camelCase (and enhanced-filter) terms. `id` filters the public id (the part
    // after the operator prefix). A field without an entry (e.g. `abbreviation`) is dropped like any other
    // unknown field instead of failing with a SQL error.
    private static readonly Dictionary<string, string> StopColumns = new( StringComparer.OrdinalIgnoreCase )
    {
      [ "id" ]            = StopPublicIdSql,
      [ "code" ]          = "s.stop_code",
      [ "name" ]          = "s.stop_name",
      [ "zone" ]          = "s.zone_id",
      [ "parentStation" ] = "s.parent_station",
      [ "platformCode" ]  = "s.platform_code",
    };

    // Sorting by id uses the length first, so numeric ids sort in numeric order. Deterministic, since paging
    // over an unordered select is not.
    private static readonly Dictionary<string, string> StopSortColumns = new( StopColumns, StringComparer.OrdinalIgnoreCase )
    {
      [ "id" ]        = StopDefaultOrderSql,
      [ "latitude" ]  = "s.stop_lat",
      [ "longitude" ] = "s.stop_lon",
    };

    /// <summary>
    /// These statements are built once per instance in the constructor, because the schema name is
    /// an instance value of the base context. Their named placeholders must be bound under the same
    /// names by the load methods.
    /// </summary>
    private readonly string       _stopMonitoringSql;
    private readonly string       _connectionRoutesSql;
    private readonly string       _shapeJourneyStopSql;
    private readonly string       _shapeByVariantSql;
    private readonly string       _routeShapesSql;
    private readonly string       _activeDayTypesSql;
    private readonly ILogger<VdvDataReadContext> _logger;

    /// <summary>
    /// Hands all connection settings to the base context, then builds the schema-qualified
    /// statements, which read SchemaName after the base constructor has run.
    /// </summary>
    public VdvDataReadContext( IDataContextRegistry dbContextRegistry, string connectionString, NpgsqlDataSource dataSource, ILoggerFactory loggerFactory, string context = "" )
      : base( dbContextRegistry, connectionString, dataSource, loggerFactory, context )
    {
      // The load methods bind @operator_id on every call, as DBNull when no operator is given, so
      // the database function always receives its full argument list.
      _stopMonitoringSql   = $"SELECT * FROM {SchemaName}.load_stop_monitoring( @stop_id, @operating_day, @from_seconds, @window_seconds, @route_id, @row_limit, @operator_id )";
      _connectionRoutesSql = $"SELECT * FROM {SchemaName}.load_connection_routes( @stop_id, @operating_day, @arrival_seconds, @window_seconds, @exclude_route_id, @row_limit, @operator_id )";
      _shapeJourneyStopSql = $"SELECT * FROM {SchemaName}.load_shape_journey_stop( @journey_id, @operator_id )";
      // Returns the points of one stored shape in sequence order. LoadShapeJourneyStopAsync binds
      // the journey's variant id as @shape_id.
      _shapeByVariantSql   = $"SELECT sequence, latitude, longitude, distance_travelled FROM {SchemaName}.shape_point WHERE shape_id = @shape_id ORDER BY sequence";
      // This statement has no WHERE or ORDER BY of its own; LoadRouteShapesAsync appends both.
      // Because the view is read with SELECT *, its columns are looked up by name.
      _routeShapesSql      = $"SELECT * FROM {SchemaName}.route_shapes";
      // Can yield several rows with one day type number each, or none when the day has no calendar
      // entry.
      _activeDayTypesSql   = $"SELECT day_type_no FROM {SchemaName}.calendar_day WHERE operating_day = @operating_day";
      _logger              = loggerFactory.CreateLogger<VdvDataReadContext>();
    }

    /// <summary>
    /// Reads one line and, on request, its variants in two statements on one connection. Returns
    /// null when no line matches the id, or the id and the operator when one is given.
    /// </summary>
    public async Task<Route> LoadRouteByIdAsync( string routeId, bool includeVariants, string operatorId = null, CancellationToken cancellationToken = default )
    {
      // Each reader is disposed at the end of its block before the next command runs, because an
      // Npgsql connection allows only one open reader at a time.
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      var sql = $@"SELECT id, short_name, long_name, route_type, color, text_color, operator_id
FROM   {SchemaName}.line
WHERE  id = @route_id";

      // A blank or whitespace operator id counts as none, so the SQL clause and its parameter are
      // added together or not at all.
      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql += " AND operator_id = @operator_id";

      Route route = null;

      await using( var command = new NpgsqlCommand( sql, connection ) ) {
        command.Parameters.AddWithValue( "route_id", routeId );
        if( hasOperator )
          command.Parameters.AddWithValue( "operator_id", operatorId );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        // Only the first matching row is used. The short name is read with GetString, so it must
        // not be NULL, while the long name and agency fall back to an empty string.
        if( await reader.ReadAsync( cancellationToken ) ) {
          route = new Route {
            RouteId        = reader.GetString( 0 ),
            RouteShortName = reader.GetString( 1 ),
            RouteLongName  = ReadString( reader, 2 ) ?? "",
            RouteType      = reader.GetInt32( 3 ),
            RouteColor     = ReadString( reader, 4 ),
            RouteTextColor = ReadString( reader, 5 ),
            AgencyId       = ReadString( reader, 6 ) ?? "",
          };
        } }

      // Skips the second round-trip when the line was not found or variants were not requested.
      if( route == null || !includeVariants )
        return route;

      // Variants need no operator check of their own, because the line already passed it. NULL
      // direction numbers sort last, then variants sort by code within a direction.
      sql = $@"SELECT id, variant_code, name, direction_no, origin_point_id, origin_name, destination_point_id, destination_name, distance
FROM   {SchemaName}.line_variant
WHERE  line_id = @route_id
ORDER BY direction_no NULLS LAST, variant_code";

      await using( var command = new NpgsqlCommand( sql, connection ) ) {
        command.Parameters.AddWithValue( "route_id", routeId );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        while( await reader.ReadAsync( cancellationToken ) ) {
          route.Variants.Add( new RouteVariant {
            VariantId          = reader.GetString( 0 ),
            VariantCode        = reader.GetString( 1 ),
            Name               = ReadString( reader, 2 ),
            DirectionId        = ReadInt32( reader, 3 ),
            OriginStopId       = ReadString( reader, 4 ),
            OriginName         = ReadString( reader, 5 ),
            DestinationStopId  = ReadString( reader, 6 ),
            DestinationName    = ReadString( reader, 7 ),
            Distance           = reader.GetDouble( 8 ),
          } ); } }

      return route;
    }

    // With an operator, a stop is only returned when one of the operator's routes serves it.
    public async Task<Stop> LoadStopByIdAsync( string stopId, bool includeRoutes, string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      // The operator scope is not part of this lookup; it is checked against route_stop in the
      // second statement.
      var sql = $@"SELECT stop_id, stop_code, stop_name, platform_code, stop_lat, stop_lon, zone_id, global_id, parent_station, parent_station_name
FROM   {SchemaName}.stop
WHERE  stop_id = @stop_id";

      Stop stop = null;

      await using( var command = new NpgsqlCommand( sql, connection ) ) {
        command.Parameters.AddWithValue( "stop_id", stopId );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        if( await reader.ReadAsync( cancellationToken ) ) {
          // A missing latitude or longitude becomes 0 rather than null.
          stop = new Stop {
            StopId            = reader.GetString( 0 ),
            StopCode          = ReadString( reader, 1 ),
            StopName          = ReadString( reader, 2 ),
            PlatformCode      = ReadString( reader, 3 ),
            StopLat           = ReadDouble( reader, 4 ) ?? 0,
            StopLon           = ReadDouble( reader, 5 ) ?? 0,
            ZoneId            = ReadString( reader, 6 ),
            GlobalId          = ReadString( reader, 7 ),
            ParentStation     = ReadString( reader, 8 ),
            ParentStationName = ReadString( reader, 9 ),
          };
        } }

      // An unknown id gives null, whatever the operator and includeRoutes values are.
      if( stop == null )
        return null;

      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( !includeRoutes && !hasOperator ) // nothing to do, spare the second round-trip

        return stop;

      // The route list doubles as the operator check: with an operator only that operator's routes
      // are read, and an empty list means the operator does not serve the stop.
      sql = $@"SELECT route_id, route_short_name, route_long_name, route_type
FROM   {SchemaName}.route_stop
WHERE  stop_id = @stop_id";

      if( hasOperator )
        sql += " AND operator_id = @operator_id";

      sql += " ORDER BY route_short_name";

      var     routes     = new List<StopRoute>();

      await using( var command = new NpgsqlCommand( sql, connection ) ) {
        command.Parameters.AddWithValue( "stop_id", stopId );
        if( hasOperator )
          command.Parameters.AddWithValue( "operator_id", operatorId );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        while( await reader.ReadAsync( cancellationToken ) ) {
          routes.Add( new StopRoute {
            RouteId        = reader.GetString( 0 ),
            RouteShortName = ReadString( reader, 1 ) ?? "",
            RouteLongName  = ReadString( reader, 2 ),
            RouteType      = reader.GetInt32( 3 ),
          } ); } }

      // A stop nobody here serves is invisible to this consumer: report it as absent (a 404) rather than as a served-but-empty stop.

      if( hasOperator && routes.Count == 0 )
        return null;

      // With an operator but includeRoutes false, the routes were read only for the check and are
      // dropped here.
      if( includeRoutes ) {
        foreach( var route in routes )
          stop.Routes.Add( route ); }

      return stop;
    }

    // With an operator, only stops on a variant of one of the operator's lines are listed.
    public async Task<IList<Stop>> LoadStopsAsync( string operatorId = null, CancellationToken cancellationToken = default )
    {
      // Unpaged counterpart of the filtered overload: it uses the same column list, point type
      // filter, operator filter and default order, and reads each row through ReadStop.
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      // The type filter supplies the WHERE keyword, so the operator clause, which starts with AND,
      // can be appended directly.
      var sql = $"{StopColumnsSql} FROM {SchemaName}.stop s{StopTypeFilterSql}";
      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql += StopOperatorFilterSql;

      sql += $" ORDER BY {StopDefaultOrderSql}";

      await using var command = new NpgsqlCommand( sql, connection );
      if( hasOperator )
        command.Parameters.AddWithValue( "operator_id", operatorId );

      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<Stop>();

      while( await reader.ReadAsync( cancellationToken ) )
        result.Add( ReadStop( reader ) );

      return result;
    }

    /// <summary>
    /// The stops list: filtering, sorting and paging in SQL - nothing is filtered or sorted in memory after
    /// the load. Only white-listed fields reach the statement, and every filter value is passed as a parameter;
    /// unknown fields are ignored.
    ///
    /// The operator filter is part of the dynamic WHERE clause, so it applies to the total as well.
    /// </summary>
    public async Task<PagedResult<Stop>> LoadStopsAsync( DynamicFilterParams filterParams, string operatorId = null, CancellationToken cancellationToken = default )
    {
      // When no pagination is given, the defaults of a new PaginationParams supply the page size
      // and skip used for LIMIT and OFFSET.
      var pagination = filterParams.Pagination ?? new PaginationParams();

      await using var connection = await GetOpenNpgsqlConnectionAsync();

      // --- WHERE: operator filter + enhanced filter (every filtered column is white-listed, params only) ---
      var where      = new StringBuilder( StopTypeFilterSql );
      // One parameter list serves both the count and the page statement, so both filter exactly
      // the same rows.
      var parameters = new List<NpgsqlParameter>();
      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator ) {
        where.Append( StopOperatorFilterSql );
        // When present, operator_id is always the first parameter, so filter parameters then start
        // at f1 instead of f0.
        parameters.Add( new NpgsqlParameter( "operator_id", operatorId ) ); }

      // A null Filters list means no filters. Latitude and longitude exist only as sort keys, so
      // filters on them are skipped like unknown fields.
      foreach( var filter in filterParams.Filters ?? new List<FilterCriteria>() ) {
        // Only the mapped SQL text from StopColumns is interpolated into the statement, never
        // filter.Field itself.
        if( String.IsNullOrWhiteSpace( filter.Field ) || !StopColumns.TryGetValue( filter.Field, out var column ) )
          continue; // unknown/unsupported field: ignored

        // Example: with an operator and the filters name Contains "a_b", zone IsNull and code
        // Equal "x", the name filter is bound as f1 with "a\_b", IsNull adds no parameter, and the
        // code filter becomes f2. Names stay unique because they count only the parameters
        // actually added.
        var p     = $"f{parameters.Count}";
        // A null value becomes an empty string. Equal then matches only columns whose value is
        // empty, while Contains builds '%' || '' || '%' and matches every non-NULL value.
        var value = filter.Value?.ToString() ?? String.Empty;
        switch( filter.Operator ) {
          // Both ignore case and are exact opposites: NotEqual also matches NULL columns through
          // IS DISTINCT FROM.
          case FilterOperator.Equal:        where.Append( $" AND LOWER( {column} ) = LOWER( @{p} )" ); break;
          case FilterOperator.NotEqual:     where.Append( $" AND LOWER( {column} ) IS DISTINCT FROM LOWER( @{p} )" ); break;
          // The value is escaped after the clause is written and before it is bound below.
          // Backslash is PostgreSQL's default LIKE escape character, so \% and \_ match literally.
          case FilterOperator.Contains:     where.Append( $" AND {column} ILIKE '%' || @{p} || '%'" ); value = EscapeLike( value ); break;
          case FilterOperator.StartsWith:   where.Append( $" AND {column} ILIKE @{p} || '%'" ); value = EscapeLike( value ); break;
          case FilterOperator.EndsWith:     where.Append( $" AND {column} ILIKE '%' || @{p}" ); value = EscapeLike( value ); break;
          // Here continue moves on to the next filter of the foreach, not just out of the switch,
          // so the parameter add below is skipped.
          case FilterOperator.IsNull:       where.Append( $" AND {column} IS NULL" ); continue; // no parameter
          case FilterOperator.IsNotNull:    where.Append( $" AND {column} IS NOT NULL" ); continue; // no parameter
          // Any other operator aborts the whole request with NotSupportedException; it is not
          // ignored the way an unknown field is.
          default: throw new NotSupportedException( $"Operator {filter.Operator} is not supported on VDV stops" ); }

        parameters.Add( new NpgsqlParameter( p, value ) ); }

      // --- ORDER BY: white-listed columns only + the default order as tail for stable paging ---
      var orderBy = new List<string>();
      // A null Sorts list leaves only the default order. Sorting by id descending expands to
      // "length( s.stop_id ) DESC NULLS LAST, s.stop_id DESC NULLS LAST".
      foreach( var sort in filterParams.Sorts ?? new List<SortParam>() ) {
        // Unknown or blank sort fields are skipped silently. Direction text comes from a bool,
        // never from input, and applies to each expression of the column.
        if( !String.IsNullOrWhiteSpace( sort.Field ) && StopSortColumns.TryGetValue( sort.Field, out var column ) )
          orderBy.AddRange( column.Split( ',' ).Select( part => $"{part.Trim()} {( sort.Descending ? "DESC" : "ASC" )} NULLS LAST" ) ); }

      // The default order is appended even when it repeats a requested sort. Rows that tie on
      // every requested column still get one fixed order, so pages neither overlap nor skip rows.
      orderBy.Add( StopDefaultOrderSql );

      // --- total, then the page ---
      var totalSql = $"SELECT COUNT(*) FROM {SchemaName}.stop s{where}";
      // The count uses the same WHERE text and parameters as the page, without ORDER BY or LIMIT.
      int totalCount;
      await using( var command = new NpgsqlCommand( totalSql, connection ) ) {
        // Both statements receive clones, so no parameter object is placed into two command
        // collections.
        foreach( var p in parameters )
          command.Parameters.Add( p.Clone() );
        // Convert.ToInt32 narrows the bigint returned by COUNT(*).
        totalCount = Convert.ToInt32( await command.ExecuteScalarAsync( cancellationToken ) ); }

      var items = new List<Stop>();
      // With a zero total the page statement is skipped, and an empty item list is returned with
      // the requested paging numbers.
      if( totalCount > 0 ) {
        var pageSql = $@"{StopColumnsSql} FROM {SchemaName}.stop s{where}
ORDER BY {String.Join( ", ", orderBy )} LIMIT @page_size OFFSET @skip";
        await using var command = new NpgsqlCommand( pageSql, connection );
        foreach( var p in parameters )
          command.Parameters.Add( p.Clone() );

        command.Parameters.AddWithValue( "page_size", pagination.PageSize );
        // A negative skip is clamped to 0, because PostgreSQL rejects a negative OFFSET. PageSize
        // is passed through unchanged.
        command.Parameters.AddWithValue( "skip", Math.Max( 0, pagination.Skip ) );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        while( await reader.ReadAsync( cancellationToken ) )
          items.Add( ReadStop( reader ) ); }

      // PageNumber and PageSize echo the request, not the number of items actually read.
      return new PagedResult<Stop> { Items = items, TotalCount = totalCount, PageNumber = pagination.PageNumber, PageSize = pagination.PageSize };
    }

    /// <summary>
    /// Returns one RouteShape per variant with all of its points. The route and variant lists are
    /// optional and combine with AND; a null or empty list adds no condition.
    /// </summary>
    public async Task<IList<RouteShape>> LoadRouteShapesAsync( IList<string> routeIds, IList<string> variantIds, string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync(); // shapes: one polyline per variant, its points in sequence order

      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );

      var sql = new StringBuilder( _routeShapesSql );
      // WHERE 1 = 1 lets every optional condition begin with AND, whichever of them are present.
      sql.AppendLine( " WHERE 1 = 1" );
      // The single bound array serves both comparisons, so one list may mix route ids and short
      // names.
      if( routeIds?.Count > 0 )
        sql.AppendLine( " AND ( route_id = ANY( @route_ids ) OR short_name = ANY( @route_ids ) )" ); // accept both the route id and the short name
      if( variantIds?.Count > 0 )
        sql.AppendLine( " AND variant_id = ANY( @variant_ids )" ); // exact variant selection
      if( hasOperator )
        sql.AppendLine( " AND operator_id = @operator_id" );
      // The grouping loop below relies on this order, because the rows of one variant must arrive
      // together.
      sql.AppendLine( " ORDER BY route_id, variant_id, sequence" );

      await using var command = new NpgsqlCommand( sql.ToString(), connection );
      if( routeIds?.Count > 0 )
        command.Parameters.AddWithValue( "route_ids", routeIds.ToArray() );
      if( variantIds?.Count > 0 )
        command.Parameters.AddWithValue( "variant_ids", variantIds.ToArray() );

      if( hasOperator )
        command.Parameters.AddWithValue( "operator_id", operatorId );
      await using var reader = await command.ExecuteReaderAsync( cancellationToken );

      var             result  = new List<RouteShape>();
      RouteShape current = null;
      while( await reader.ReadAsync( cancellationToken ) ) {
        // A new shape starts whenever the variant id differs from the previous row. Example: rows
        // (R1,V1,1), (R1,V1,2), (R1,V2,1) give two shapes, the first with two points and the
        // second with one.
        var variantId = reader.GetString( reader.GetOrdinal( "variant_id" ) );
        if( current == null || current.VariantId != variantId ) {
          // Header fields, including the distance, come from the first row of each variant; later
          // rows of that variant only add points.
          current = new RouteShape {
            RouteId   = reader.GetString( reader.GetOrdinal( "route_id" ) ),
            ShortName = ReadString( reader, reader.GetOrdinal( "short_name" ) ) ?? "",
            RouteName = ReadString( reader, reader.GetOrdinal( "route_name" ) ) ?? "",
            Color     = ReadString( reader, reader.GetOrdinal( "color" ) ),
            Distance  = ReadDouble( reader, reader.GetOrdinal( "distance" ) ) ?? 0,
            VariantId = variantId,
            ShapeId   = reader.GetString( reader.GetOrdinal( "shape_id" ) ),
          };
          result.Add( current ); }

        current.Points.Add( new ShapePoint {
          Sequence = reader.GetInt32( reader.GetOrdinal( "sequence" ) ),
          Latitude = reader.GetDouble( reader.GetOrdinal( "latitude" ) ),
          Longitude = reader.GetDouble( reader.GetOrdinal( "longitude" ) ),
        } ); }

      return result;
    }

    /// <summary>
    /// Returns null when the function yields no row for the journey. Otherwise returns the
    /// journey's calls, plus its shape points when a variant id is known.
    /// </summary>
    public async Task<ShapeJourneyStop> LoadShapeJourneyStopAsync( string journeyId, string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync(); // A journey's calls plus the stored shape points of its variant.

      ShapeJourneyStop result = null;
      string           variantId = null;

      await using( var command = new NpgsqlCommand( _shapeJourneyStopSql, connection ) ) {
        command.Parameters.AddWithValue( "journey_id", journeyId );
        // A blank operator is sent as SQL NULL, and the database function receives it like any
        // other argument.
        command.Parameters.AddWithValue( "operator_id", (Object)NullIfBlank( operatorId ) ?? DBNull.Value );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        while( await reader.ReadAsync( cancellationToken ) ) {
          // Journey-level columns repeat on every row, but only the first row's copy is kept,
          // while every row, the first included, adds one stop.
          if( result == null ) {
            // The variant id is kept separately because it keys the second statement.
            variantId = ReadString( reader, 1 );
            result    = new ShapeJourneyStop {
              TripId    = reader.GetString( 0 ),
              VariantId = variantId ?? String.Empty,
              RouteId   = ReadString( reader, 2 ) ?? "",
              Headsign  = ReadString( reader, 3 ),
              AgencyId  = ReadString( reader, 4 ),
              Stops     = new List<ShapeJourneyStopStop>(),
              Shapes    = new List<ShapeJourneyStopShape>(),
            }; }

          // Stops keep the row order of the function result; nothing is sorted here.
          result.Stops.Add( new ShapeJourneyStopStop {
            Sequence             = reader.GetInt32( 5 ),
            StopId               = reader.GetString( 6 ),
            StopName             = ReadString( reader, 7 ) ?? "",
            Latitude             = ReadDouble( reader, 8 ) ?? 0,
            Longitude            = ReadDouble( reader, 9 ) ?? 0,
            Distance             = reader.GetDouble( 10 ),
            AimedArrivalTime     = VdvTime.ToServiceTime( reader.GetInt32( 11 ) ),
            AimedDepartureTime   = VdvTime.ToServiceTime( reader.GetInt32( 12 ) ),
            NoBoarding           = reader.GetBoolean( 13 ),
            NoAlighting          = reader.GetBoolean( 14 ), } ); } }

      // Without a variant id there is no shape to look up, so the journey is returned with an
      // empty Shapes list.
      if( result == null || String.IsNullOrEmpty( variantId ) )
        return result;

      await using( var command = new NpgsqlCommand( _shapeByVariantSql, connection ) ) {

        command.Parameters.AddWithValue( "shape_id", variantId );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        // The points arrive in sequence order from _shapeByVariantSql, and each one carries the
        // variant id as its ShapeId.
        while( await reader.ReadAsync( cancellationToken ) )
          result.Shapes.Add( new ShapeJourneyStopShape {
            ShapeId   = variantId,
            Sequence  = reader.GetInt32( 0 ),
            Latitude  = reader.GetDouble( 1 ),
            Longitude = reader.GetDouble( 2 ),
            Distance  = reader.GetDouble( 3 ),
          } );
      }
      return result;
    }

    /// <summary>
    /// Maps the rows of load_stop_monitoring to visits. The ordinals below must follow the
    /// function's column order, and fromSeconds, windowSeconds and limit are passed through
    /// unchanged.
    /// </summary>
    public async Task<IList<MonitoredStopVisit>> LoadStopMonitoringAsync( string stopId,
      DateOnly operatingDay,
      int      fromSeconds,
      int      windowSeconds,
      string   routeId,
      int      limit,
      string   operatorId = null,
      CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();
      await using var command    = new NpgsqlCommand( _stopMonitoringSql, connection );

      command.Parameters.AddWithValue( "stop_id", stopId );
      command.Parameters.AddWithValue( "operating_day", operatingDay );
      command.Parameters.AddWithValue( "from_seconds", fromSeconds );
      command.Parameters.AddWithValue( "window_seconds", windowSeconds );
      // A blank route id is sent as SQL NULL, the same way as a blank operator.
      command.Parameters.AddWithValue( "route_id", (Object)NullIfBlank( routeId ) ?? DBNull.Value );
      command.Parameters.AddWithValue( "row_limit", limit );
      command.Parameters.AddWithValue( "operator_id", (Object)NullIfBlank( operatorId ) ?? DBNull.Value );
      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<MonitoredStopVisit>();
      // UtcNow gives DateTimeKind.Utc here, while the aimed times built by ToLocalDateTime have
      // Kind Unspecified.
      var             now = DateTime.UtcNow; // one timestamp for the whole response, instead of one per visit

      while( await reader.ReadAsync( cancellationToken ) ) {
        // Each row brings its own operating day, which frames both the journey reference and the
        // aimed times of that row.
        var rowOperatingDay = reader.GetFieldValue<DateOnly>( 0 ); // times come as seconds after midnight of the operating day

        // DestinationName falls back from column 12 to column 16, then to an empty string.
        // MonitoringRef and StopPointRef are both read from column 3.
        result.Add( new MonitoredStopVisit {
          RecordedAtTime = now,
          MonitoringRef = reader.GetString( 3 ),
          MonitoredVehicleJourney = new MonitoredVehicleJourney {
            RouteRef = reader.GetString( 5 ),
            PublishedRouteName = ReadString( reader, 6 ) ?? "",
            OperatorRef = ReadString( reader, 9 ) ?? "",
            DirectionRef = ReadInt32( reader, 11 ),
            DestinationName = ReadString( reader, 12 ) ?? ReadString( reader, 16 ) ?? "",
            DestinationRef = ReadString( reader, 15 ) ?? "",
            OriginRef = ReadString( reader, 13 ) ?? "",
            OriginName = ReadString( reader, 14 ) ?? "",
            Monitored = false, // timetable data only
            FramedVehicleJourneyRef = new FramedVehicleJourneyRef {
              DataFrameRef         = rowOperatingDay.ToString( "yyyy-MM-dd" ),
              DatedVehicleJourneyRef = reader.GetString( 1 ),
            },
            MonitoredCall = new MonitoredCall {
              StopPointRef     = reader.GetString( 3 ),
              StopPointName    = ReadString( reader, 4 ),
              Order            = reader.GetInt32( 2 ),
              AimedArrivalTime = ToLocalDateTime( rowOperatingDay, reader.GetInt32( 17 ) ),
              AimedDepartureTime = ToLocalDateTime( rowOperatingDay, reader.GetInt32( 18 ) ),
              NoBoarding       = reader.GetBoolean( 19 ),
              NoAlighting      = reader.GetBoolean( 20 ),
            },
          },
        } ); }

      return result;
    }

    /// <summary>
    /// Uses the same calling pattern as stop monitoring, against load_connection_routes. A blank
    /// excluded route or operator is sent as NULL, and the times are folded into a time of day by
    /// ToTimeOnly, so any day offset is lost.
    /// </summary>
    public async Task<IList<ConnectionRoute>> LoadConnectionRoutesAsync( string stopId,
      DateOnly operatingDay,
      int      arrivalSeconds,
      int      windowSeconds,
      string   excludeRouteId,
      int      limit,
      string   operatorId = null,
      CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      await using var command = new NpgsqlCommand( _connectionRoutesSql, connection );
      command.Parameters.AddWithValue( "stop_id", stopId );
      command.Parameters.AddWithValue( "operating_day", operatingDay );
      command.Parameters.AddWithValue( "arrival_seconds", arrivalSeconds );
      command.Parameters.AddWithValue( "window_seconds", windowSeconds );
      command.Parameters.AddWithValue( "exclude_route_id", (Object)NullIfBlank( excludeRouteId ) ?? DBNull.Value );
      command.Parameters.AddWithValue( "row_limit", limit );
      command.Parameters.AddWithValue( "operator_id", (Object)NullIfBlank( operatorId ) ?? DBNull.Value );
      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<ConnectionRoute>();

      while( await reader.ReadAsync( cancellationToken ) ) {
        result.Add( new ConnectionRoute {
          TripId               = reader.GetString( 1 ),
          StopSequence         = reader.GetInt32( 2 ),
          StopId               = reader.GetString( 3 ),
          StopName             = ReadString( reader, 4 ),
          RouteId              = reader.GetString( 5 ),
          RouteShortName       = ReadString( reader, 6 ) ?? "",
          RouteLongName        = ReadString( reader, 7 ) ?? "",
          RouteType            = reader.GetInt32( 8 ),
          AgencyId             = ReadString( reader, 9 ) ?? "",
          AgencyName           = ReadString( reader, 10 ) ?? "",
          Headsign             = ReadString( reader, 11 ),
          AimedArrivalTime     = ToTimeOnly( reader.GetInt32( 12 ) ),
          AimedDepartureTime   = ToTimeOnly( reader.GetInt32( 13 ) ),
          MinimumTransferTime  = ReadInt32( reader, 14 ),
        } ); }

      return result;
    }

    // --- route pickers / schedule --------------------------------------------------------------

    public async Task<IList<Route>> LoadRoutesAsync( bool includeVariants, string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync(); // All lines (of the operator), with their variants - one round-trip each: the variants are assigned to their lines by id.

      // Lines are ordered by short name, with the id breaking ties so the order is fixed.
      var sql = $@"SELECT id, short_name, long_name, route_type, color, text_color, operator_id
FROM   {SchemaName}.line";

      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql += " WHERE operator_id = @operator_id";

      sql += " ORDER BY short_name, id";

      var routes = new List<Route>();

      await using( var command = new NpgsqlCommand( sql, connection ) ) {
        if( hasOperator )
          command.Parameters.AddWithValue( "operator_id", operatorId );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        while( await reader.ReadAsync( cancellationToken ) ) {
          routes.Add( new Route {
            RouteId        = reader.GetString( 0 ),
            RouteShortName = reader.GetString( 1 ),
            RouteLongName  = ReadString( reader, 2 ) ?? "",
            RouteType      = reader.GetInt32( 3 ),
            RouteColor     = ReadString( reader, 4 ),
            RouteTextColor = ReadString( reader, 5 ),
            AgencyId       = ReadString( reader, 6 ) ?? "",
          } ); } }

      // An empty line list skips the variant query, which would otherwise run with an empty array.
      if( !includeVariants || routes.Count == 0 )
        return routes;

      // ToDictionary needs unique line ids; a repeated id throws ArgumentException.
      var byRouteId = routes.ToDictionary( route => route.RouteId );

      // Within each line this keeps the variant order of LoadRouteByIdAsync: direction with NULLs
      // last, then variant code.
      sql = $@"SELECT line_id, id, variant_code, name, direction_no, origin_point_id, origin_name, destination_point_id, destination_name, distance
FROM   {SchemaName}.line_variant
WHERE  line_id = ANY( @route_ids )
ORDER BY line_id, direction_no NULLS LAST, variant_code";

      await using( var command = new NpgsqlCommand( sql, connection ) ) {
        command.Parameters.AddWithValue( "route_ids", byRouteId.Keys.ToArray() );

        await using var reader = await command.ExecuteReaderAsync( cancellationToken );
        while( await reader.ReadAsync( cancellationToken ) ) {
          // Each row is attached by its line_id; a row whose line is not in the dictionary is
          // skipped.
          if( byRouteId.TryGetValue( reader.GetString( 0 ), out var route ) ) {
            route.Variants.Add( new RouteVariant {
              VariantId          = reader.GetString( 1 ),
              VariantCode        = reader.GetString( 2 ),
              Name               = ReadString( reader, 3 ),
              DirectionId        = ReadInt32( reader, 4 ),
              OriginStopId       = ReadString( reader, 5 ),
              OriginName         = ReadString( reader, 6 ),
              DestinationStopId  = ReadString( reader, 7 ),
              DestinationName    = ReadString( reader, 8 ),
              Distance           = reader.GetDouble( 9 ),
            } ); } } }

      return routes;
    }

    // Termini of a line: one row per distinct destination point of its variants, with the first journey of a variant ending there as the trip id. Variants that carry journeys are preferred, then by direction and variant code.

    public async Task<IList<RouteDestination>> LoadRouteDestinationsAsync( string routeId, string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      var sql = new StringBuilder();
      // DISTINCT ON keeps the first row per destination point under the inner ORDER BY, which must
      // therefore begin with destination_point_id. The lateral subquery picks each variant's
      // earliest journey by start time, then id, or none when the variant has no journey.
      sql.AppendLine( $@"WITH termini AS (
  SELECT DISTINCT ON ( v.destination_point_id )
         j.journey_id                                   AS trip_id     ,
         v.id                                           AS variant_id  ,
         v.destination_point_id                         AS stop_id     ,
         COALESCE( v.destination_name, s.stop_name )    AS stop_name   ,
         v.line_id                                      AS route_id    ,
         v.variant_code                                 AS variant_code,
         v.direction_no                                 AS direction_no
  FROM   {SchemaName}.line_variant v
         JOIN      {SchemaName}.line l ON l.id     = v.line_id
         LEFT JOIN {SchemaName}.stop s ON s.stop_id = v.destination_point_id
         LEFT JOIN LATERAL (
           SELECT jj.id AS journey_id
           FROM   {SchemaName}.journey jj
           WHERE  jj.variant_id = v.id
           ORDER  BY jj.start_time, jj.id
           LIMIT  1
         ) j ON TRUE
  WHERE  v.line_id              = @route_id
    AND  v.destination_point_id IS NOT NULL" );

      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql.AppendLine( "    AND l.operator_id = @operator_id" );

      // ( j.journey_id IS NULL ) sorts false before true, which is how variants with a journey
      // win. If variant A has no journeys and variant B has one, B's row is kept even when A has
      // the lower direction number.
      sql.AppendLine( "  ORDER BY v.destination_point_id, ( j.journey_id IS NULL ), v.direction_no NULLS LAST, v.variant_code" );
      sql.AppendLine( ")" );
      sql.AppendLine( "SELECT trip_id, variant_id, stop_id, stop_name, route_id, variant_code, direction_no" );
      sql.AppendLine( "FROM   termini" );
      // The outer query re-sorts the kept termini for output; the inner ORDER BY only serves
      // DISTINCT ON.
      sql.AppendLine( "ORDER BY direction_no NULLS LAST, stop_name" );

      await using var command = new NpgsqlCommand( sql.ToString(), connection );
      command.Parameters.AddWithValue( "route_id", routeId );
      if( hasOperator )
        command.Parameters.AddWithValue( "operator_id", operatorId );

      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<RouteDestination>();

      while( await reader.ReadAsync( cancellationToken ) ) {
        // TripId becomes an empty string when the kept variant has no journey. The stop name falls
        // back in SQL from the variant's destination name to the stop's name, then to an empty
        // string here.
        result.Add( new RouteDestination {
          TripId        = ReadString( reader, 0 ) ?? "",
          VariantId     = reader.GetString( 1 ),
          StopId        = reader.GetString( 2 ),
          StopName      = ReadString( reader, 3 ) ?? "",
          RouteId       = reader.GetString( 4 ),
          VariantCode   = ReadString( reader, 5 ),
          DirectionId   = ReadInt32( reader, 6 ),
        } ); }

      return result;
    }

    // --- GTFS-shaped data views ------------------------------------------------------

    public async Task<IList<TripStopInfo>> LoadTripStopInfoAsync( string journeyId, string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      var sql = $@"SELECT journey_id, sequence, stop_id, stop_name, stop_lat, stop_lon, route_id,
       arrival_time, departure_time, distance_travelled, no_boarding, no_alighting, headsign
FROM   {SchemaName}.journey_stop_info
WHERE  journey_id = @journey_id";

      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql += " AND operator_id = @operator_id";

      // Calls come back in sequence order; a journey outside the given operator yields an empty
      // list.
      sql += " ORDER BY sequence";

      await using var command = new NpgsqlCommand( sql, connection );
      command.Parameters.AddWithValue( "journey_id", journeyId );
      if( hasOperator )
        command.Parameters.AddWithValue( "operator_id", operatorId );

      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<TripStopInfo>();

      while( await reader.ReadAsync( cancellationToken ) ) {
        // Times are kept as TimeSpan, so calls after midnight keep their day offset: 90000 seconds
        // becomes 1.01:00:00, where ToTimeOnly would give 01:00.
        result.Add( new TripStopInfo {
          TripId             = reader.GetString( 0 ),
          StopSequence       = reader.GetInt32( 1 ),
          StopId             = reader.GetString( 2 ),
          StopName           = ReadString( reader, 3 ) ?? "",
          StopLat            = ReadDouble( reader, 4 ) ?? 0,
          StopLon            = ReadDouble( reader, 5 ) ?? 0,
          RouteId            = reader.GetString( 6 ),
          ArrivalTime        = TimeSpan.FromSeconds( reader.GetInt32( 7 ) ),
          DepartureTime      = TimeSpan.FromSeconds( reader.GetInt32( 8 ) ),
          ShapeDistTraveled  = ReadDouble( reader, 9 ),
          NoBoarding         = reader.GetBoolean( 10 ),
          NoAlighting        = reader.GetBoolean( 11 ),
          Headsign           = ReadString( reader, 12 ),
        } ); }

      return result;
    }

    #region

    /// <summary>
    /// A thin wrapper that returns the per-line stop list of LoadRouteStopsAsync under this name.
    /// </summary>
    public async Task<IList<RouteStop>> LoadTripStopInfoByRouteAsync( string routeId, string operatorId = null, CancellationToken cancellationToken = default )
    {
      return await LoadRouteStopsAsync( routeId, operatorId, cancellationToken );
    }

    public async Task<IList<RouteStop>> LoadTripStopInfoByAllRouteAsync( string operatorId = null, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync(); // One row per stop on any line variant (of the operator), with the first line calling at it.

      var sql = new StringBuilder();
      // DISTINCT ON ( vp.point_id ) keeps one row per stop. Under the ORDER BY below that is the
      // row with the lowest line id, then the lowest direction number (NULL last), then the lowest
      // sequence.
      sql.AppendLine( $@"SELECT DISTINCT ON ( vp.point_id )
       vp.point_id    AS stop_id     ,
       s.stop_name    AS stop_name   ,
       s.stop_lat     AS stop_lat    ,
       s.stop_lon     AS stop_lon    ,
       vp.line_id     AS route_id    ,
       vp.sequence    AS sequence    ,
       v.direction_no AS direction_no
FROM   {SchemaName}.line_variant_point vp
       JOIN {SchemaName}.line_variant v ON v.id      = vp.variant_id
       JOIN {SchemaName}.line         l ON l.id      = vp.line_id
       JOIN {SchemaName}.stop         s ON s.stop_id = vp.point_id
WHERE  1 = 1" );

      // The operator condition is checked on the line, so a stop is listed only when it is called
      // at by one of that operator's lines.
      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql.AppendLine( "  AND l.operator_id = @operator_id" );

      sql.AppendLine( "ORDER BY vp.point_id, vp.line_id, v.direction_no NULLS LAST, vp.sequence" );

      await using var command = new NpgsqlCommand( sql.ToString(), connection );
      if( hasOperator )
        command.Parameters.AddWithValue( "operator_id", operatorId );

      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<RouteStop>();

      while( await reader.ReadAsync( cancellationToken ) ) {
        // The integer direction is turned into text; a NULL direction stays null.
        result.Add( new RouteStop {
          StopId       = reader.GetString( 0 ),
          StopName     = ReadString( reader, 1 ) ?? "",
          StopLat      = ReadDouble( reader, 2 ) ?? 0,
          StopLon      = ReadDouble( reader, 3 ) ?? 0,
          RouteId      = reader.GetString( 4 ),
          StopSequence = reader.GetInt32( 5 ),
          Direction    = ReadInt32( reader, 6 )?.ToString(),
        } ); }

      return result;
    }

    #endregion

    /// <summary>Day type numbers of the calendar on an operating day.</summary>
    public async Task<IReadOnlyList< int >> LoadActiveDayTypesAsync( DateOnly operatingDay, CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();
      await using var command    = new NpgsqlCommand( _activeDayTypesSql, connection );

      // Returns an empty list when the operating day has no calendar rows.
      command.Parameters.AddWithValue( "operating_day", operatingDay );
      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<int>();

      while( await reader.ReadAsync( cancellationToken ) )
        result.Add( reader.GetInt32( 0 ) );

      return result;
    }

    /// <summary>
    /// First operator by id, or null when there is none. Used when a request carries no operator context of
    /// its own.
    /// </summary>
    public async Task<String> LoadPrimaryOperatorIdAsync( CancellationToken cancellationToken = default )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();
      await using var command    = new NpgsqlCommand( "SELECT id FROM " + SchemaName + ".operator ORDER BY id LIMIT 1", connection );
      // ExecuteScalarAsync yields null when the table is empty, and "as String" turns that, or an
      // id that is not text, into null.
      return await command.ExecuteScalarAsync( cancellationToken ) as String; }

    // An operator sees a stop if a variant of one of its lines calls at it.

    private String StopOperatorFilterSql => $@" AND EXISTS ( SELECT 1
              FROM   {SchemaName}.line_variant_point vp
                     JOIN {SchemaName}.line l ON l.id = vp.line_id
              WHERE  vp.point_id = s.stop_id
                AND  l.operator_id = @operator_id )";

    /// <summary>
    /// Maps the ten columns of StopColumnsSql by position. stop_id must be non-NULL, while missing
    /// coordinates become 0.
    /// </summary>
    private static Stop ReadStop( System.Data.Common.DbDataReader reader )
    {
      return new Stop
      {
        StopId            = reader.GetString( 0 ),
        StopCode          = ReadString( reader, 1 ),
        StopName          = ReadString( reader, 2 ),
        PlatformCode      = ReadString( reader, 3 ),
        StopLat           = ReadDouble( reader, 4 ) ?? 0,
        StopLon           = ReadDouble( reader, 5 ) ?? 0,
        ZoneId            = ReadString( reader, 6 ),
        GlobalId          = ReadString( reader, 7 ),
        ParentStation     = ReadString( reader, 8 ),
        ParentStationName = ReadString( reader, 9 ),
      };
    }

    // Wildcard characters are literal for the API consumer. The LIKE escape character itself is also a valid name character, so it must be escaped as well.
    private static string EscapeLike( String value )
    {
      // Backslashes are doubled first; otherwise the backslashes added for % and _ would be
      // doubled again. Example: "50%_a\b" becomes "50\%\_a\\b".
      return value.Replace( @"\", @"\\" ).Replace( "%", @"\%" ).Replace( "_", @"\_" );
    }

    /// <summary>
    /// Called stops of a line: one row per (direction, stop) over all its variants, ordered by direction,
    /// then by sequence. With an operator, only the operator's line is read.
    /// </summary>

    private async Task<IList<RouteStop>> LoadRouteStopsAsync( String routeId, String operatorId, CancellationToken cancellationToken )
    {
      await using var connection = await GetOpenNpgsqlConnectionAsync();

      var sql = new StringBuilder();
      // DISTINCT ON ( line, direction, point ) merges a stop that several variants of one
      // direction call at into one row with its lowest sequence: sequences 3 and 5 yield one row
      // with 3. A stop served in both directions yields one row per direction.
      sql.AppendLine( $@"WITH calls AS (
  SELECT DISTINCT ON ( vp.line_id, v.direction_no, vp.point_id )
         vp.line_id     AS route_id    ,
         v.direction_no AS direction_no,
         vp.point_id    AS stop_id     ,
         vp.sequence    AS sequence    ,
         s.stop_name    AS stop_name   ,
         s.stop_lat     AS stop_lat    ,
         s.stop_lon     AS stop_lon
  FROM   {SchemaName}.line_variant_point vp
         JOIN {SchemaName}.line_variant v ON v.id      = vp.variant_id
         JOIN {SchemaName}.line         l ON l.id      = vp.line_id
         JOIN {SchemaName}.stop         s ON s.stop_id = vp.point_id
  WHERE  vp.line_id = @route_id" );

      var hasOperator = !String.IsNullOrWhiteSpace( operatorId );
      if( hasOperator )
        sql.AppendLine( "    AND l.operator_id = @operator_id" );

      sql.AppendLine( "  ORDER BY vp.line_id, v.direction_no NULLS LAST, vp.point_id, vp.sequence" );
      sql.AppendLine( ")" );
      sql.AppendLine( "SELECT route_id, direction_no, stop_id, sequence, stop_name, stop_lat, stop_lon" );
      sql.AppendLine( "FROM   calls" );
      // The outer query re-sorts the merged rows by direction and sequence; the inner ORDER BY
      // only serves DISTINCT ON.
      sql.AppendLine( "ORDER BY route_id, direction_no NULLS LAST, sequence" );

      await using var command = new NpgsqlCommand( sql.ToString(), connection );
      command.Parameters.AddWithValue( "route_id", routeId );
      if( hasOperator )
        command.Parameters.AddWithValue( "operator_id", operatorId );

      await using var reader = await command.ExecuteReaderAsync( cancellationToken );
      var             result = new List<RouteStop>();

      while( await reader.ReadAsync( cancellationToken ) ) {
        // The direction is converted to text as in LoadTripStopInfoByAllRouteAsync; missing names
        // and coordinates fall back to "" and 0.
        result.Add( new RouteStop { RouteId = reader.GetString( 0 ), Direction = ReadInt32( reader, 1 )?.ToString(), StopId = reader.GetString( 2 ), StopSequence = reader.GetInt32( 3 ), StopName = ReadString( reader, 4 ) ?? "", StopLat = ReadDouble( reader, 5 ) ?? 0, StopLon = ReadDouble( reader, 6 ) ?? 0, } ); }

      return result;
    }

    private static TimeOnly ToTimeOnly( Int32 seconds )
    {
      // Folds the seconds into one day: 90000 gives 3600, which is 01:00.
      var within = seconds % 86400;
      // In C# -600 % 86400 is -600, so 86400 is added to get 85800, which is 23:50.
      if( within < 0 )
        within += 86400; // a scheduled pre-midnight instant that fell onto the other side of midnight

      return TimeOnly.FromTimeSpan( TimeSpan.FromSeconds( within ) );
    }

    /// <summary>
    /// Nothing is folded here: seconds past 86400 roll into the next calendar day, so 90000 gives
    /// 01:00 on the day after the operating day, with DateTimeKind.Unspecified.
    /// </summary>
    private static DateTime ToLocalDateTime( DateOnly operatingDay, Int32 seconds )
    {
      return operatingDay.ToDateTime( TimeOnly.MinValue ).AddSeconds( seconds );
    }

    /// <summary>
    /// Opens every stop list WHERE clause so that all appended filters can start with AND. It
    /// assumes the stop table is aliased s.
    /// </summary>
    private static readonly string StopTypeFilterSql = " WHERE s.point_type_no = 1";

    /// <summary>
    /// Blank and whitespace-only strings both become null, which callers then send as DBNull.
    /// </summary>
    private static String NullIfBlank( String value ) => String.IsNullOrWhiteSpace( value ) ? null : value;
    /// <summary>
    /// The Read helpers turn SQL NULL into a C# null. Non-nullable columns are read with the plain
    /// getters, which throw on NULL.
    /// </summary>
    private static String ReadString( System.Data.Common.DbDataReader reader, Int32 ordinal ) => reader.IsDBNull( ordinal ) ? null : reader.GetString( ordinal );

    private static Int32? ReadInt32(  System.Data.Common.DbDataReader reader, Int32 ordinal ) => reader.IsDBNull( ordinal ) ? null : reader.GetInt32( ordinal );
    private static Double? ReadDouble( System.Data.Common.DbDataReader reader, Int32 ordinal ) => reader.IsDBNull( ordinal ) ? null : reader.GetDouble( ordinal );
  }
}
