#!/usr/bin/env bash
# Starts the program: builds it, starts the server stand-in on 127.0.0.1 and runs the host
# example against it. Typed commands come from standard input. Arguments go to the host.
set -e
cd "$(dirname "$0")/.."
dotnet build host/Host.csproj -nologo -v q >&2
port=${PORT:-8080}
python3 stubs/server/server.py --port "$port" --state "${GAME_DATA:-data}/server-state.json" 2>>"${SERVER_LOG:-/dev/null}" >/dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
mkdir -p "${GAME_DATA:-data}"
sleep 1
GAME_SERVER=http://127.0.0.1:$port mono host/bin/Debug/net48/Host.exe "$@"
