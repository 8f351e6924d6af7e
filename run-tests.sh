#!/usr/bin/env bash
# Builds ChannelPackager and its tests, then runs the tests under Mono with a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ChannelPackager.Tests/ChannelPackager.Tests.csproj -c Release -nologo -v quiet
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
timeout 1200 xvfb-run -a mono "$runner" tests/ChannelPackager.Tests/bin/Release/net48/ChannelPackager.Tests.dll -parallel none -noappdomain "$@"
