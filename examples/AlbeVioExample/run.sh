#!/usr/bin/env bash
# Starts the SQL Server stand-in with AlbeVio's schema and the example rows, runs the example as
# the given user (ADMIN by default) on firm 1, period 1, then stops the stand-in.
set -e
cd "$(dirname "$0")/../.."
dotnet build stubs/SqlServerStub -nologo -v q >/dev/null
dotnet build examples/AlbeVioExample -nologo -v q >/dev/null
log=$(mktemp)
dotnet stubs/SqlServerStub/bin/Debug/net10.0/SqlServerStub.dll 14330 AlbeVio/schema.sql examples/AlbeVioExample/rows.sql >"$log" 2>&1 &
stub=$!
trap 'kill $stub; rm -f "$log"' EXIT
until grep -q listening "$log"; do kill -0 $stub; sleep 0.2; done
mono examples/AlbeVioExample/bin/Debug/net48/AlbeVioExample.exe 127.0.0.1,14330 VELMEVIK "${1:-ADMIN}" "${2:-}" 1 1
