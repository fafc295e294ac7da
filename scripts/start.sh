#!/usr/bin/env bash
# Starts the service with all it needs, then prints its URL: installs what a new machine lacks, builds the web app
# and the stand-ins, starts PostgreSQL with the schema, the stand-in program of stubs/StandIn and the host
# (Apache with mod_mono). What runs keeps its files in $CARGO_RUN_DIR (default /tmp/cargoexchange);
# mail that the service sends lands in $CARGO_RUN_DIR/mail. A new start stops what an earlier one left running.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=${CARGO_RUN_DIR:-/tmp/cargoexchange}
WEBROOT=$ROOT/src/CargoExchangeEway
PG_BIN=/usr/lib/postgresql/15/bin
PG_PORT=15433
PSQL=(psql -h 127.0.0.1 -p $PG_PORT -U postgres -v ON_ERROR_STOP=1 -q)

need=()
[ -f /usr/lib/mono/gac/System.Web.Mvc/3.0.0.0__31bf3856ad364e35/System.Web.Mvc.dll ] || need+=(mono-complete)
[ -f /usr/lib/apache2/modules/mod_mono.so ] || need+=(apache2 libapache2-mod-mono)
[ -x /usr/bin/mod-mono-server4 ] || need+=(mono-apache-server4)
[ -x $PG_BIN/initdb ] || need+=(postgresql-15)
command -v curl >/dev/null || need+=(curl)
command -v ora2pg >/dev/null || need+=(ora2pg)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

[ -f "$RUN/apache/httpd.pid" ] && apache2 -f "$RUN/apache/httpd.conf" -k stop 2>/dev/null || true
pkill -f "$RUN/apache/mod_mono_server" || true
[ -f "$RUN/standin.pid" ] && kill "$(cat "$RUN/standin.pid")" 2>/dev/null || true
[ -f "$RUN/pg/data/postmaster.pid" ] && runuser -u postgres -- $PG_BIN/pg_ctl -D "$RUN/pg/data" -m fast -w stop >/dev/null || true
rm -rf "$RUN"
mkdir -p "$RUN/mail" "$RUN/apache"

dotnet build "$WEBROOT/CargoExchangeEway.csproj" -nologo -v q
dotnet build "$ROOT/stubs/StandIn/StandIn.csproj" -nologo -v q -o "$RUN/standin"

install -d -o postgres -g postgres "$RUN/pg"
(cd /tmp && runuser -u postgres -- $PG_BIN/initdb -D "$RUN/pg/data" -A trust -U postgres >/dev/null)
(cd /tmp && runuser -u postgres -- $PG_BIN/pg_ctl -D "$RUN/pg/data" -l "$RUN/pg/log" -w \
    -o "-p $PG_PORT -k $RUN/pg -c listen_addresses=127.0.0.1" start >/dev/null)
"${PSQL[@]}" -c "CREATE DATABASE cargoexchangedb"
"${PSQL[@]}" -d cargoexchangedb -f "$WEBROOT/App_Data/schema.sql" -f "$ROOT/stubs/StandIn/oracle.sql"

MAIL_DIR="$RUN/mail" setsid dotnet "$RUN/standin/StandIn.dll" >"$RUN/standin.log" 2>&1 </dev/null &
echo $! >"$RUN/standin.pid"

chown www-data "$RUN/apache"
sed "s#@WEBROOT@#$WEBROOT#g; s#@RUN@#$RUN#g" "$ROOT/host/apache.conf" >"$RUN/apache/httpd.conf"
apache2 -f "$RUN/apache/httpd.conf" -k start

URL=http://127.0.0.1:8085/api/
for _ in $(seq 180); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "${URL}CxInterface/GetGSTINDetails?gstin=" || true)
    [ "$code" = 400 ] && break
    sleep 1
done
[ "$code" = 400 ] || { echo "the service did not start; see $RUN/apache/error.log" >&2; exit 1; }
kill -0 "$(cat "$RUN/standin.pid")" || { echo "the stand-ins did not start; see $RUN/standin.log" >&2; exit 1; }
echo "Cargo Exchange e-way bill service: $URL (api/CxInterface, api/CustomerInterface)"
