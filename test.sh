#!/usr/bin/env bash
# Builds BlogReader and runs its tests under Mono, with Xvfb as the display.
set -euo pipefail
cd "$(dirname "$0")"
need=""
dpkg -s mono-complete >/dev/null 2>&1 || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb"
command -v xauth >/dev/null || need="$need xauth"
command -v gcc >/dev/null || need="$need gcc"
command -v pkg-config >/dev/null || need="$need pkg-config"
if [ -n "$need" ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test tests/BlogReader.Tests/BlogReader.Tests.csproj "$@"
