#!/usr/bin/env bash
# Restores and builds the solution, runs the tests under Mono and ends with "N passed, N failed".
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build IxraVik.sln -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
out=$(mktemp)
set +e
(cd tests/bin/Debug/net48 && mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Tests.dll) 2>&1 | tee "$out"
code=${PIPESTATUS[0]}
count() { sed -n "s/.*Tests  Total:.*$1: \([0-9]*\).*/\1/p" "$out"; }
total=$(sed -n 's/.*Tests  Total: \([0-9]*\).*/\1/p' "$out")
failed=$(( $(count Failed) + $(count Errors) ))
echo "$(( ${total:-0} - failed - $(count Skipped) )) passed, $failed failed"
rm -f "$out"
exit $code
