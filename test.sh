#!/bin/bash
# Builds the program, the stand-ins and the tests, then runs all tests under Xvfb.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
dotnet build stubs/OvenDevice -nologo -v q
dotnet build tests/OvenMonitor.Tests -nologo -v q
LD_PRELOAD="$PWD/stubs/ptyshim.so" xvfb-run -a -s "-screen 0 1024x768x24" dotnet test tests/OvenMonitor.Tests --no-build -nologo "$@"
