#!/bin/sh
# Starts the calibrator here against a full bench: builds the modem-line stand-in, the program and the
# bench, plugs in every bench device kind in a work directory (the first argument, default ./work) and
# starts ProbitCalibrator.exe there under Mono. A display is needed: a desktop, or xvfb-run -a.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
mkdir -p stubs/modemlines/bin
gcc -shared -fPIC -O2 -o stubs/modemlines/bin/libmodemlines.so.$$ stubs/modemlines/modemlines.c -ldl
mv stubs/modemlines/bin/libmodemlines.so.$$ stubs/modemlines/bin/libmodemlines.so
dotnet build 003_ProbitCalibrator/ProbitCalibrator.csproj
dotnet build stubs/ProbitBench/ProbitBench.csproj
mkdir -p "${1:-work}"
cd "${1:-work}"
mono "$ROOT/stubs/ProbitBench/bin/Debug/net48/ProbitBench.exe" < /dev/null &
BENCH=$!
trap 'kill $BENCH' EXIT
sleep 3
LD_PRELOAD="$ROOT/stubs/modemlines/bin/libmodemlines.so" mono "$ROOT/003_ProbitCalibrator/bin/Debug/net48/ProbitCalibrator.exe"
