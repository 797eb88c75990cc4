#!/usr/bin/env bash
# Builds everything and runs the tests with mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -c Release -nologo -v q
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Release/net48/Tests.dll "$@"
