#!/usr/bin/env bash
# Starts the app: the server stand-in on 127.0.0.1 and the phone host pointed at it.
# Host options and typed commands: see README.md. The server stops when the host exits.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${DRAMENEX_PORT:-5080}"
dotnet build stubs/PhoneHost/PhoneHost.csproj -v q -nologo >&2
dotnet build stubs/DrameNexServer/DrameNexServer.csproj -v q -nologo >&2
dotnet stubs/DrameNexServer/bin/Debug/net10.0/DrameNexServer.dll --urls "http://127.0.0.1:$PORT" >&2 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
for _ in $(seq 1 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
    sleep 0.2
done
export DRAMENEX_API="http://127.0.0.1:$PORT/api/v{0}"
export GOOGLE_GEOCODING_API="http://127.0.0.1:$PORT/maps/api/geocode/json"
dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll "$@"
