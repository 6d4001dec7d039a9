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
# RenriLix as a bundle, so that MainModule.FileName (Restart) is the agent itself and not mono.
(cd 002_RenriLix/src/RenriLix/bin/Debug/net48 &&
    sed 's#</configuration>#<dllmap dll="user32" target="libwinstubs.so"/><dllmap dll="wintrust.dll" target="libwinstubs.so"/></configuration>#' \
        /etc/mono/config > mono-config &&
    mkbundle --simple --deps RenriLix.exe -o RenriLix --machine-config /etc/mono/4.5/machine.config --config mono-config >/dev/null)
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo
