#!/usr/bin/env bash
# Starts the web API replacement (stubs/Api) on a free loopback port, points the app at it and
# runs the app on the device with typed commands from standard input; the API stops on quit.
# Arguments go to the device: --data DIR (default ./data) and key=value extras for the first start.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build examples/Device/Device.csproj -nologo -v q >/dev/null
dotnet build stubs/Api/Api.csproj -nologo -v q >/dev/null
port=$((20000 + RANDOM % 20000))
while (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done
dotnet stubs/Api/bin/Debug/net10.0/IxvaZo.Api.dll --urls "http://127.0.0.1:$port" >/dev/null 2>&1 &
api=$!
trap 'kill $api 2>/dev/null' EXIT
for _ in $(seq 100); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
IXVAZO_API_URL="http://127.0.0.1:$port" dotnet examples/Device/bin/Debug/net10.0/Device.dll "$@"
