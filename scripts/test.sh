#!/usr/bin/env bash
# Installs, builds everything and runs all tests under Mono (windows under Xvfb).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash scripts/printer.sh
dotnet build QuasaRix.slnx -nologo -v q
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
export MONO_IOMAP=all
# The card-terminal stand-in's shim lets the library's serial port open its pseudo-terminal.
export LD_PRELOAD=$PWD/stubs/CardTerminal/bin/Debug/net48/ptyshim.so
log=$(mktemp)
status=0
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/bin/Debug/net48/QuasaRix.Tests.dll -noappdomain 2>&1 | tee "$log" || status=$?
summary=$(grep -E "Total: [0-9]+" "$log" | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
exit $status
