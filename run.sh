#!/usr/bin/env bash
# ./run.sh start: builds and starts the example host with the plug-in; ./run.sh test: builds and runs the tests.
# Either way the MongoDB stand-in from stubs/ runs on a local port for as long as they do, and OBSALIN_MONGODB points at it.
set -euo pipefail
cd "$(dirname "$0")"
project=example/Host.csproj
[ "${1:-start}" = test ] && project=tests/Tests.csproj
dotnet build "$project" -nologo -v q
port=${MONGO_PORT:-27117}
mono stubs/bin/Debug/net48/Stubs.exe "$port" &
trap "kill $!" EXIT
[ "${1:-start}" = test ] && export XDG_DATA_HOME="$(mktemp -d)"
export OBSALIN_MONGODB="mongodb://127.0.0.1:$port/obsalin" MONO_IOMAP=all
display=(); [ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
if [ "${1:-start}" = test ]; then
  "${display[@]}" mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow "${@:2}"
else
  "${display[@]}" mono example/bin/Debug/net48/Host.exe
fi
