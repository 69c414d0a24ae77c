#!/usr/bin/env bash
# Builds the solution and runs every test under Mono (in Xvfb, since tests make controls).
set -eo pipefail
cd "$(dirname "$0")"
dotnet build WelnoRio.slnx -nologo -v q
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/WelnoRio.Tests.dll "$@"
