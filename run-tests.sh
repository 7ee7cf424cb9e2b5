#!/usr/bin/env bash
# Installs what the build and the tests need, builds, starts the SQL Server stand-in on a fresh data
# folder and runs the tests under Xvfb; fails when one fails.
set -euo pipefail
cd "$(dirname "$0")"
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil libmono-system-data4.0-cil xvfb
dotnet build
python3 stubs/tds_server.py "$(mktemp -d)" KartIslemleri/sql 14330 &
trap "kill $!" EXIT
until (echo > /dev/tcp/127.0.0.1/14330) 2> /dev/null; do sleep 0.2; done
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/bin/Debug/net48/Tests.dll -parallel none -noshadow
