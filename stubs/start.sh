#!/bin/sh
# Starts WifiUpdater on Linux with its stand-ins (README): builds it, which sets the stand-ins up
# beside it, starts a module stand-in on COM7 with version VERSION (default 2.0.0-021) and runs
# the program under Mono, under Xvfb when there is no display. Usage: stubs/start.sh [VERSION]
set -e
cd "$(dirname "$0")/.."
dotnet build src/WifiUpdater -v q -nologo
cd src/WifiUpdater/bin/Debug/net48
python3 ublox_module.py COM7 "${1:-2.0.0-021}" &
trap 'kill $! 2>/dev/null' EXIT
if [ -n "$DISPLAY" ]; then run=; else run='xvfb-run -a'; fi
$run env LD_PRELOAD="$PWD/libptyfix.so" mono WifiUpdater.exe
