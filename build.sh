#!/usr/bin/env bash
# Builds the library, its tests and the example, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/FRInterop.Tests.csproj
dotnet build examples/Example.csproj
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/FRInterop.Tests.dll -noshadow
