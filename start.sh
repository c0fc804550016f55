#!/bin/bash
# Builds the price checker and the store server stand-in if needed, starts the server on
# 127.0.0.1 at the PORT of MelneVan.xml, then the price checker on $DISPLAY (or under Xvfb when
# there is none). Bar codes are typed on standard input, one a line.
cd "$(dirname "$0")"
dotnet build -v q -nologo src/MelneVan/MelneVan.csproj >&2 && dotnet build -v q -nologo stubs/StoreServer/StoreServer.csproj >&2 || exit 1
app=src/MelneVan/bin/Debug/net48
port=$(sed -n 's:.*<PORT>\(.*\)</PORT>.*:\1:p' $app/MelneVan.xml)
mono stubs/StoreServer/bin/Debug/net48/StoreServer.exe "${port:-4242}" < /dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
if [ -n "$DISPLAY" ]; then
    mono $app/MelneVan.exe
else
    xvfb-run -a -s "-screen 0 480x640x24" mono $app/MelneVan.exe
fi
