#!/usr/bin/env bash
# Builds everything, the stand-ins in stubs/ included, and runs the tests: bash build.sh
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o stubs/winstubs/libwinstubs.so stubs/winstubs/winstubs.c \
    $(pkg-config --cflags --libs libmsi-1.0) -lX11
for wxs in 001_Solbetec/sample/*.wxs; do
    (cd "$(dirname "$wxs")" && wixl -o "$(basename "${wxs%.wxs}").msi" "$(basename "$wxs")")
done
dotnet build SignOn.sln -nologo -v q
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo
