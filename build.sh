#!/usr/bin/env bash
# Installs the Debian packages the build needs (if missing), builds everything and runs the tests with mono.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-complete libgdiplus fonts-freefont-ttf"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    sudo=$([ "$(id -u)" = 0 ] || echo sudo)
    $sudo apt-get update
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y $missing
fi
dotnet build PdfPlugin.slnx -c Release -nologo -v q
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Release/net48/Tests.dll "$@"
