#!/usr/bin/env bash
# Builds every project and runs all the tests under Mono (inside a virtual X display where there is none).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build Certificado.slnx -nologo -v quiet
RUNNER=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
XVFB=""; [ -z "$DISPLAY" ] && XVFB="xvfb-run -a"
export MONO_IOMAP=all
# the tests link SoftHSM2 here under a token driver's name
export PKCS11_DRIVERS=${PKCS11_DRIVERS:-/tmp/certificado-pkcs11}
# the dynamic loader passes over a LD_LIBRARY_PATH folder that is missing when mono starts
mkdir -p "$PKCS11_DRIVERS"
export LD_LIBRARY_PATH=$PKCS11_DRIVERS${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
cd tests/bin/Debug/net48 && $XVFB mono "$RUNNER" Tests.dll -noshadow "$@"
