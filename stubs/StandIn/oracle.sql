-- Part of the stand-in for the Oracle-compatible server (PgRelay.cs): what Oracle has and PostgreSQL lacks, the way
-- Oracle means it. TRUNC(date), which the mails' SQL calls, returning the timestamp's date.
CREATE FUNCTION public.trunc(value timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT CAST(value AS date)';
-- TO_DATE with one argument (GetCNSDetails): of text in the form of TO_CHAR(date, 'DD-MON-YYYY'), and of a date,
-- whose time it drops.
CREATE FUNCTION public.to_date(value text) RETURNS date LANGUAGE sql IMMUTABLE AS $$SELECT to_date(value, 'DD-MON-YYYY')$$;
CREATE FUNCTION public.to_date(value timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT CAST(value AS date)';
-- || of dates, and of text and a date: a NULL counts as empty, and an empty result is NULL.
CREATE FUNCTION public.oracle_concat(left_value text, right_value text) RETURNS text LANGUAGE sql IMMUTABLE
    AS $$SELECT nullif(coalesce(left_value, '') || coalesce(right_value, ''), '')$$;
CREATE FUNCTION public.oracle_concat(left_value date, right_value date) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT public.oracle_concat(CAST(left_value AS text), CAST(right_value AS text))';
CREATE FUNCTION public.oracle_concat(left_value text, right_value date) RETURNS text LANGUAGE sql IMMUTABLE
    AS 'SELECT public.oracle_concat(left_value, CAST(right_value AS text))';
CREATE OPERATOR public.|| (LEFTARG = date, RIGHTARG = date, FUNCTION = public.oracle_concat);
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = date, FUNCTION = public.oracle_concat);
-- Date arithmetic: a timestamp less a date is a number of days.
CREATE FUNCTION public.days_between(later timestamp, earlier date) RETURNS numeric LANGUAGE sql IMMUTABLE
    AS 'SELECT CAST(extract(epoch FROM later - CAST(earlier AS timestamp)) / 86400 AS numeric)';
CREATE OPERATOR public.- (LEFTARG = timestamp, RIGHTARG = date, FUNCTION = public.days_between);
