#!/usr/bin/env bash
# Builds every project and runs all the tests under Mono (inside a virtual X display where there is none).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build Certificado.slnx -nologo -v quiet
RUNNER=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
XVFB=""; [ -z "$DISPLAY" ] && XVFB="xvfb-run -a"
export MONO_IOMAP=all
cd tests/bin/Debug/net48 && $XVFB mono "$RUNNER" Tests.dll "$@"
