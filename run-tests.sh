#!/usr/bin/env bash
# Builds the whole solution and runs every test under mono, inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SettingsAndAlerts.slnx
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow "$@"
