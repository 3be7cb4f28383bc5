#!/usr/bin/env bash
# Builds and starts QuasaRix under Mono, passing its command-line words through.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build QuasaRix.slnx -nologo -v q
export MONO_IOMAP=all
# The stand-ins for myWebLog (port 8088) and the SMTP server (port 25; set smtpServer 127.0.0.1),
# and for the Nets card terminal on COM1 and its host (port 9670).
mono stubs/Services/bin/Debug/net48/QuasaRix.StandIns.exe 8088 25 8089 8090 &
standins=$!
mono stubs/CardTerminal/bin/Debug/net48/QuasaRix.CardTerminal.exe 1 9670 &
terminal=$!
trap 'kill $standins $terminal' EXIT
export LD_PRELOAD=$PWD/stubs/CardTerminal/bin/Debug/net48/ptyshim.so
export QUASARIX_MYWEBLOG_URL=http://127.0.0.1:8088/API/api_quasarix_utf8.php
sleep 1
exe=001_QuasaRix/src/QuasaRix/bin/Debug/net48/QuasaRix.exe
if [ -n "${DISPLAY:-}" ]; then
    mono "$exe" "$@"
else
    xvfb-run -a -s "-screen 0 1024x768x24" mono "$exe" "$@"
fi
