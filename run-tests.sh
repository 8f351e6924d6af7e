#!/usr/bin/env bash
# Builds ChannelPackager and its tests, then runs the tests under Mono with a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ChannelPackager.Tests/ChannelPackager.Tests.csproj -c Release -nologo -v quiet
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=$(mktemp)
timeout 1200 xvfb-run -a mono "$runner" tests/ChannelPackager.Tests/bin/Release/net48/ChannelPackager.Tests.dll \
    -parallel none -noappdomain "$@" | tee "$out"
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' "$out" |
    while read -r total errors failed skipped; do
        echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
    done
rm -f "$out"
