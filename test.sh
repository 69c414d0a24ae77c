#!/usr/bin/env bash
# Builds the solution and runs every test under Mono (in Xvfb, since tests make controls), with
# HOME (and so the settings folder) pointed at a scratch folder. Starts MariaDB on this machine
# for the database tests (as root, or through sudo).
set -eo pipefail
cd "$(dirname "$0")"
dotnet build WelnoRio.slnx -nologo -v q
# Mono's SerialPort needs this shim on the serial simulator's pty (stubs/serial/ptyshim.c).
gcc -shared -fPIC -o stubs/serial/ptyshim.so stubs/serial/ptyshim.c -ldl
export WELNORIO_DATABASE_XML="${WELNORIO_DATABASE_XML:-$PWD/tests/bin/database.xml}"
SUDO=""
[ "$(id -u)" -ne 0 ] && SUDO="sudo"
$SUDO env WELNORIO_DATABASE_XML="$WELNORIO_DATABASE_XML" bash WelnoRio.Communications/sql/start-mariadb.sh
xvfb-run -a env HOME="$(mktemp -d)" LD_PRELOAD="$PWD/stubs/serial/ptyshim.so" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/WelnoRio.Tests.dll -noappdomain "$@"
