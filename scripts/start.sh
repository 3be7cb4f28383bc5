#!/usr/bin/env bash
# Builds and starts QuasaRix under Mono, passing its command-line words through.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build QuasaRix.slnx -nologo -v q
export MONO_IOMAP=all
exe=001_QuasaRix/src/QuasaRix/bin/Debug/net48/QuasaRix.exe
if [ -n "${DISPLAY:-}" ]; then
    mono "$exe" "$@"
else
    xvfb-run -a -s "-screen 0 1024x768x24" mono "$exe" "$@"
fi
