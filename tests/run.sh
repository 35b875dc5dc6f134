#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under Mono; ends with the line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
# The program keeps its preferences and files under the user's application data: the tests get their own.
export XDG_CONFIG_HOME=$(mktemp -d)
dotnet build CircuitManager.sln -c Debug -nologo -v q
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -n 1)
log=$(mktemp)
set +e
(cd tests/bin/Debug && xvfb-run -a mono "$runner" CircuitManager.Tests.dll -noshadow -parallel none "$@") 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$log" | tail -n 1 || true)
rm -f "$log"
if [ -z "$summary" ]; then
  echo "0 passed, 1 failed"
  exit 1
fi
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit "$status"
