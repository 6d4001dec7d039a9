#!/usr/bin/env bash
# Builds everything, the stand-ins in stubs/ included, and runs the tests: bash build.sh
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SignOn.sln -nologo -v q
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo
