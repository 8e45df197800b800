#!/usr/bin/env bash
# Builds everything and runs all tests under Mono (in xvfb-run, for the WinForms tests).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build ValviDor.sln -c Release
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tests=(tests/*/bin/Release/*.Tests.dll)
# Mono's HKEY_LOCAL_MACHINE for the test run, so the tests leave the machine's own settings alone.
export MONO_REGISTRY_PATH=$(mktemp -d)
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT
xvfb-run -a mono "$runner" "${tests[@]}" -parallel none -xml TestResults.xml "$@"
