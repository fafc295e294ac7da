-- Part of the stand-in for the Oracle-compatible server (PgRelay.cs): Oracle's TRUNC(date), which the mails' SQL
-- calls, returning the timestamp's date.
CREATE FUNCTION public.trunc(value timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS 'SELECT CAST(value AS date)';
