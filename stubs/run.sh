#!/usr/bin/env bash
# Starts the web-service stand-in and the device stand-in together:
#   stubs/run.sh HOME [PORT] [server options ...]
# HOME is the app's folder on the device (an empty folder is a first run); PORT defaults to 50000.
# Commands are read from standard input (see README); the server stops when the device quits.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
home=${1:?usage: stubs/run.sh HOME [PORT] [server options]}; port=${2:-50000}; shift $(( $# > 1 ? 2 : 1 ))
dotnet build "$root/WMS.sln" -v q -nologo > /dev/null
mkdir -p "$home"; work=$(mktemp -d)
dotnet "$root/stubs/Server/bin/Debug/net10.0/Server.dll" --port "$port" --cert "$work/server.pem" "$@" > "$work/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$work"' EXIT
until grep -q "Listening" "$work/server.log"; do kill -0 $server || { cat "$work/server.log"; exit 1; }; sleep 0.2; done
SSL_CERT_FILE="$work/server.pem" dotnet "$root/stubs/Device/bin/Debug/net10.0/Device.dll" --home "$home" --broadcast 127.0.0.1
