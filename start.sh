#!/usr/bin/env bash
# Builds the client and the web service's stand-in, starts the stand-in (data in stubs/data),
# then runs the client from its own folder with the arguments given here.
set -e
cd "$(dirname "$0")"
dotnet build stubs -v q -nologo
dotnet build src -v q -nologo
port=$(grep -o '127.0.0.1:[0-9]*' src/App.config | cut -d: -f2)
mono stubs/bin/wxmStub.exe "$port" stubs/data &
trap 'kill $!' EXIT
until (echo > /dev/tcp/127.0.0.1/$port) 2> /dev/null; do sleep 0.2; done
cd src/bin/Debug/net48
[ -f worldpro.ini ] || cp ../../../../stubs/worldpro.ini .
mkdir -p send
mono wxmClient.exe "$@"
