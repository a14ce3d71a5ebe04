-- Views that the read queries select from.

-- One row per point; only points of type 1 are stops to the readers.
CREATE OR REPLACE VIEW vdv.stop AS
SELECT p.id             AS stop_id,
       p.short_name     AS stop_code,
       p.name           AS stop_name,
       p.platform_name  AS platform_code,
       p.latitude       AS stop_lat,
       p.longitude      AS stop_lon,
       p.zone_no::text  AS zone_id,
       p.global_id      AS global_id,
       p.ref_point_id   AS parent_station,
       p.ref_point_name AS parent_station_name,
       p.point_type_no  AS point_type_no
FROM   vdv.point p;

-- Each line that calls at a stop, once.
CREATE OR REPLACE VIEW vdv.route_stop AS
SELECT DISTINCT
       vp.point_id  AS stop_id,
       l.id         AS route_id,
       l.short_name AS route_short_name,
       l.long_name  AS route_long_name,
       l.route_type AS route_type,
       l.operator_id
FROM   vdv.line_variant_point vp
       JOIN vdv.line l ON l.id = vp.line_id;

-- The shape points of each variant (the shape id is the variant id) with its line.
CREATE OR REPLACE VIEW vdv.route_shapes AS
SELECT l.id         AS route_id,
       l.short_name AS short_name,
       l.long_name  AS route_name,
       l.color      AS color,
       v.distance   AS distance,
       v.id         AS variant_id,
       sp.shape_id  AS shape_id,
       sp.sequence  AS sequence,
       sp.latitude  AS latitude,
       sp.longitude AS longitude,
       l.operator_id
FROM   vdv.shape_point sp
       JOIN vdv.line_variant v ON v.id = sp.shape_id
       JOIN vdv.line         l ON l.id = v.line_id;

-- One row per stop time of a journey.
CREATE OR REPLACE VIEW vdv.journey_stop_info AS
SELECT st.journey_id,
       st.sequence,
       st.point_id  AS stop_id,
       p.name       AS stop_name,
       p.latitude   AS stop_lat,
       p.longitude  AS stop_lon,
       j.line_id    AS route_id,
       st.arrival_time,
       st.departure_time,
       st.distance_travelled,
       st.no_boarding,
       st.no_alighting,
       j.headsign,
       l.operator_id
FROM   vdv.journey_stop_time st
       JOIN      vdv.journey j ON j.id = st.journey_id
       LEFT JOIN vdv.point   p ON p.id = st.point_id
       LEFT JOIN vdv.line    l ON l.id = j.line_id;
