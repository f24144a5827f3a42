#!/usr/bin/env bash
# Starts what the tests and the example need: a local PostgreSQL cluster and the SQL Server
# stand-in (stubs/SqlServer) in front of it. Settings come from the environment:
#   PGPORT (5433), PGDATA_DIR (/tmp/daldenia-pg), SQL_PORT (14330).
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PGPORT="${PGPORT:-5433}"
PGDATA_DIR="${PGDATA_DIR:-/tmp/daldenia-pg}"
SQL_PORT="${SQL_PORT:-14330}"
PGBIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)"
RUNAS=()
if [ "$(id -u)" = 0 ]; then RUNAS=(runuser -u postgres --); fi

if [ ! -s "$PGDATA_DIR/PG_VERSION" ]; then
  mkdir -p "$PGDATA_DIR"
  [ "$(id -u)" = 0 ] && chown postgres "$PGDATA_DIR"
  "${RUNAS[@]}" "$PGBIN/initdb" -D "$PGDATA_DIR" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >/dev/null
fi
if ! "${RUNAS[@]}" "$PGBIN/pg_ctl" -D "$PGDATA_DIR" status >/dev/null 2>&1; then
  "${RUNAS[@]}" "$PGBIN/pg_ctl" -D "$PGDATA_DIR" -l "$PGDATA_DIR/server.log" \
    -o "-p $PGPORT -k /tmp -c listen_addresses=127.0.0.1" -w start >/dev/null
fi

if ! (exec 3<>"/dev/tcp/127.0.0.1/$SQL_PORT") 2>/dev/null; then
  dotnet build "$ROOT/stubs/SqlServer" -c Release -v q -nologo >/dev/null
  nohup dotnet "$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll" "$SQL_PORT" \
    "Host=127.0.0.1;Port=$PGPORT;Username=postgres" >/tmp/sqlserver-standin.log 2>&1 &
  for _ in $(seq 1 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$SQL_PORT") 2>/dev/null && break
    sleep 0.2
  done
fi
