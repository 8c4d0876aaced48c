#!/usr/bin/env bash
# Builds BlogReader when needed, starts the stand-in blog server (stubs/blogserver.py) and runs
# the reader from the working folder run/ on the current display; the server stops with it.
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
port=${BLOGSERVER_PORT:-8765}
dotnet build src/BlogReader.csproj -nologo -v q
mkdir -p run
# A new working folder gets a setting.xml whose proxy is the stand-in server, so that the
# search sites and blogs are answered by it.
if [ ! -f run/setting.xml ]; then
	cat > run/setting.xml <<XML
<?xml version="1.0" encoding="utf-8"?>
<blogReader>
  <Proxy>
    <Address>127.0.0.1</Address>
    <Port>$port</Port>
  </Proxy>
</blogReader>
XML
fi
# The server serves a copy of the sample feeds, kept in run/, so posted comments stay out of stubs/.
[ -d run/feeds ] || cp -r stubs/feeds run/feeds
python3 stubs/blogserver.py --port "$port" --root run/feeds &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
cd run
mono "$top/src/bin/Debug/net48/BlogReader.exe"
