#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1:5180 and the host stand-in on 127.0.0.1:5000, pointed at it.
# Open http://127.0.0.1:5000 in a browser. Ctrl+C stops both. A card is held to the camera by writing
# its code into a file of $TORVETIA_CARDS, e.g. echo TV-0007 > /tmp/torvetia-cards/card, then Scan.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Torvetia.slnx -v q -nologo
export TORVETIA_CARDS="${TORVETIA_CARDS:-${TMPDIR:-/tmp}/torvetia-cards}"
mkdir -p "$TORVETIA_CARDS"
trap 'kill 0' EXIT
dotnet run --no-build --project stubs/Server -- --urls http://127.0.0.1:5180 &
TORVETIA_API_URL=http://127.0.0.1:5180 \
TORVETIA_SERVER_EDITABLE="${TORVETIA_SERVER_EDITABLE:-true}" \
TORVETIA_INSTALLED_APPS="${TORVETIA_INSTALLED_APPS:-spotify}" \
TORVETIA_PHOTOS="${TORVETIA_PHOTOS:-$PWD/stubs/Server/covers}" \
  dotnet run --no-build --project stubs/Host -- --urls http://127.0.0.1:5000 &
wait
