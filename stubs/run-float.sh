#!/usr/bin/env bash
# Stand-in for the float's hardware at start: run/ is the float's working folder, run/SD its SD card,
# and a socat pseudo-terminal pair is the Bluetooth serial link: run/COM1 for the firmware, run/pc
# for the operator's PC. Runs the firmware there until it ends or is stopped; socat ends with it.
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/src/abstractState.csproj" -c Release -o "$top/run/bin" -nologo -v quiet -clp:ErrorsOnly
mkdir -p "$top/run/SD"
cd "$top/run"
socat pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=pc &
socat_pid=$!
while [ ! -e COM1 ] || [ ! -e pc ]; do sleep 0.1; done
dotnet bin/abstractState.dll &
float_pid=$!
trap 'kill $float_pid $socat_pid 2>/dev/null' EXIT INT TERM
wait $float_pid
