#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a new data folder, runs the tests, stops it.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build TimeClock.sln
export SQLSTANDIN_SA_PASSWORD="${SQLSTANDIN_SA_PASSWORD:-StandIn-sa-1}"
export TIMECLOCK_SQL_PORT="${TIMECLOCK_SQL_PORT:-14330}"
data="$(mktemp -d)"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port "$TIMECLOCK_SQL_PORT" --data "$data" &
server=$!
trap 'kill "$server"; rm -rf "$data"' EXIT
for _ in $(seq 100); do
  (echo > "/dev/tcp/127.0.0.1/$TIMECLOCK_SQL_PORT") 2>/dev/null && break
  sleep 0.2
done

dotnet test TimeClock.sln --no-build
