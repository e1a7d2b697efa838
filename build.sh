#!/bin/bash
# ./build.sh test     installs what is missing, starts the private MariaDB, builds and runs all tests
# ./build.sh example  the same set-up, then builds the example and runs it under mono
set -eo pipefail
cd "$(dirname "$0")"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1 MONO_ENV_OPTIONS=--debug DEBIAN_FRONTEND=noninteractive
missing=$(for p in mono-devel mariadb-server; do dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$missing" ]; then
  sudo=$([ "$(id -u)" = 0 ] || echo sudo)
  $sudo apt-get update && $sudo apt-get install -y $missing
fi
bash db/start-mariadb.sh
case "$1" in
  test)
    log=$(mktemp)
    dotnet test Telerik.Cms.Engine.Data.sln 2>&1 | tee "$log" || status=$?
    grep -E '^(Passed|Failed)!' "$log" | sed 's/,//g' |
      awk '{f += $4; p += $6} END {if (NR) print p " passed, " f " failed"}'
    exit ${status:-0} ;;
  example)
    dotnet build example/Example.csproj
    mono --debug example/bin/Debug/net48/Example.exe ;;
  *) echo "usage: ./build.sh test|example"; exit 2 ;;
esac
