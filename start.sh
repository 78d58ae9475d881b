#!/usr/bin/env bash
# Starts the picture server stand-in on this machine, then the game; typed commands go to the game.
cd "$(dirname "$0")"
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/pictures >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
sleep 0.5
dotnet run --project example
