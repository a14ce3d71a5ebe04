-- Functions that the read queries call. Times are seconds after midnight of the operating day; a
-- NULL route or operator means no filter. Only journeys whose day type the calendar lists for the
-- day are taken.

-- Calls at a stop departing in [from, from + window) on the day, and calls of the day before whose
-- departure less a day falls there; each row keeps its own day and seconds.
CREATE OR REPLACE FUNCTION vdv.load_stop_monitoring(
  p_stop_id text, p_operating_day date, p_from_seconds integer, p_window_seconds integer,
  p_route_id text, p_row_limit integer, p_operator_id text )
RETURNS TABLE (
  operating_day date, journey_id text, sequence integer, stop_id text, stop_name text,
  route_id text, route_short_name text, route_long_name text, route_type integer,
  operator_id text, operator_name text, direction_no integer, headsign text,
  origin_point_id text, origin_name text, destination_point_id text, destination_name text,
  arrival_time integer, departure_time integer, no_boarding boolean, no_alighting boolean )
LANGUAGE sql STABLE AS $$
  SELECT d.day, st.journey_id, st.sequence, st.point_id, p.name,
         l.id, l.short_name, l.long_name, l.route_type,
         l.operator_id, o.name, v.direction_no, j.headsign,
         v.origin_point_id, v.origin_name, v.destination_point_id, v.destination_name,
         st.arrival_time, st.departure_time, st.no_boarding, st.no_alighting
  FROM   ( VALUES ( p_operating_day, 0 ), ( p_operating_day - 1, 86400 ) ) AS d ( day, shift )
         JOIN      vdv.calendar_day c       ON c.operating_day = d.day
         JOIN      vdv.journey j            ON j.day_type_no = c.day_type_no
         JOIN      vdv.journey_stop_time st ON st.journey_id = j.id AND st.point_id = p_stop_id
         JOIN      vdv.line l               ON l.id = j.line_id
         LEFT JOIN vdv.line_variant v       ON v.id = j.variant_id
         LEFT JOIN vdv.point p              ON p.id = st.point_id
         LEFT JOIN vdv.operator o           ON o.id = l.operator_id
  WHERE  st.departure_time - d.shift >= p_from_seconds
    AND  st.departure_time - d.shift <  p_from_seconds + p_window_seconds
    AND  ( p_route_id IS NULL OR l.id = p_route_id )
    AND  ( p_operator_id IS NULL OR l.operator_id = p_operator_id )
  ORDER BY st.departure_time - d.shift, st.journey_id
  LIMIT  p_row_limit
$$;

-- Boardable departures in [arrival, arrival + window) at the stop itself (minimum transfer NULL)
-- and at the stops that transfer links from it, not before arrival plus the transfer's minimum
-- seconds; the first per route and stop.
CREATE OR REPLACE FUNCTION vdv.load_connection_routes(
  p_stop_id text, p_operating_day date, p_arrival_seconds integer, p_window_seconds integer,
  p_exclude_route_id text, p_row_limit integer, p_operator_id text )
RETURNS TABLE (
  operating_day date, journey_id text, sequence integer, stop_id text, stop_name text,
  route_id text, route_short_name text, route_long_name text, route_type integer,
  operator_id text, operator_name text, headsign text,
  arrival_time integer, departure_time integer, minimum_transfer_seconds integer )
LANGUAGE sql STABLE AS $$
  WITH targets AS (
    SELECT p_stop_id AS target_id, NULL::integer AS minimum_seconds
    UNION ALL
    SELECT t.to_point_id, t.minimum_transfer_seconds
    FROM   vdv.transfer t
    WHERE  t.from_point_id = p_stop_id
  ), calls AS (
    SELECT DISTINCT ON ( l.id, st.point_id )
           st.journey_id AS call_journey_id, st.sequence AS call_sequence, st.point_id AS call_stop_id,
           p.name AS call_stop_name, l.id AS call_route_id, l.short_name AS call_short_name,
           l.long_name AS call_long_name, l.route_type AS call_route_type, l.operator_id AS call_operator_id,
           o.name AS call_operator_name, j.headsign AS call_headsign, st.arrival_time AS call_arrival,
           st.departure_time AS call_departure, tg.minimum_seconds AS call_minimum_seconds
    FROM   targets tg
           JOIN      vdv.journey_stop_time st ON st.point_id = tg.target_id
           JOIN      vdv.journey j            ON j.id = st.journey_id
           JOIN      vdv.calendar_day c       ON c.operating_day = p_operating_day AND c.day_type_no = j.day_type_no
           JOIN      vdv.line l               ON l.id = j.line_id
           LEFT JOIN vdv.point p              ON p.id = st.point_id
           LEFT JOIN vdv.operator o           ON o.id = l.operator_id
    WHERE  NOT st.no_boarding
      AND  st.departure_time >= p_arrival_seconds + COALESCE( tg.minimum_seconds, 0 )
      AND  st.departure_time <  p_arrival_seconds + p_window_seconds
      AND  ( p_exclude_route_id IS NULL OR l.id <> p_exclude_route_id )
      AND  ( p_operator_id IS NULL OR l.operator_id = p_operator_id )
    ORDER BY l.id, st.point_id, st.departure_time, tg.minimum_seconds NULLS FIRST, st.journey_id
  )
  SELECT p_operating_day, call_journey_id, call_sequence, call_stop_id, call_stop_name,
         call_route_id, call_short_name, call_long_name, call_route_type,
         call_operator_id, call_operator_name, call_headsign,
         call_arrival, call_departure, call_minimum_seconds
  FROM   calls
  ORDER BY call_departure, call_journey_id
  LIMIT  p_row_limit
$$;

-- A journey's stop times in sequence with its header; distance 0 when unknown.
CREATE OR REPLACE FUNCTION vdv.load_shape_journey_stop( p_journey_id text, p_operator_id text )
RETURNS TABLE (
  journey_id text, variant_id text, route_id text, headsign text, operator_id text,
  sequence integer, stop_id text, stop_name text, stop_lat double precision, stop_lon double precision,
  distance_travelled double precision, arrival_time integer, departure_time integer,
  no_boarding boolean, no_alighting boolean )
LANGUAGE sql STABLE AS $$
  SELECT j.id, j.variant_id, j.line_id, j.headsign, l.operator_id,
         st.sequence, st.point_id, p.name, p.latitude, p.longitude,
         COALESCE( st.distance_travelled, 0 ), st.arrival_time, st.departure_time,
         st.no_boarding, st.no_alighting
  FROM   vdv.journey j
         JOIN      vdv.journey_stop_time st ON st.journey_id = j.id
         LEFT JOIN vdv.line l               ON l.id = j.line_id
         LEFT JOIN vdv.point p              ON p.id = st.point_id
  WHERE  j.id = p_journey_id
    AND  ( p_operator_id IS NULL OR l.operator_id = p_operator_id )
  ORDER BY st.sequence
$$;
