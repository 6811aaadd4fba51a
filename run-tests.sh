#!/bin/sh
# Builds the modem-line stand-in and every project, then runs all tests under Xvfb.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/modemlines/bin
gcc -shared -fPIC -O2 -o stubs/modemlines/bin/libmodemlines.so.$$ stubs/modemlines/modemlines.c -ldl
mv stubs/modemlines/bin/libmodemlines.so.$$ stubs/modemlines/bin/libmodemlines.so
LD_PRELOAD="$PWD/stubs/modemlines/bin/libmodemlines.so" xvfb-run -a dotnet test tests/ProbitCalibrator.Tests "$@"
