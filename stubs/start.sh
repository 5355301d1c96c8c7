#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:5180 and the host stand-in on 127.0.0.1:5000, pointed at it.
# Open http://127.0.0.1:5000 in a browser. Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Torvetia.slnx -v q -nologo
trap 'kill 0' EXIT
dotnet run --no-build --project stubs/Server -- --urls http://127.0.0.1:5180 &
TORVETIA_API_URL=http://127.0.0.1:5180 \
TORVETIA_SERVER_EDITABLE="${TORVETIA_SERVER_EDITABLE:-true}" \
TORVETIA_INSTALLED_APPS="${TORVETIA_INSTALLED_APPS:-spotify}" \
TORVETIA_PHOTOS="${TORVETIA_PHOTOS:-$PWD/stubs/Server/covers}" \
  dotnet run --no-build --project stubs/Host -- --urls http://127.0.0.1:5000 &
wait
