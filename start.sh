#!/usr/bin/env bash
# Builds and starts the program; the optional argument is a settings file to open. Without a
# display the window opens in a virtual one.
set -e
file=${1:+$(realpath "$1")}
cd "$(dirname "$0")"
dotnet build src -c Release -nologo -v q
exe=src/bin/Release/net48/FractalGenerator.exe
if [ -n "${DISPLAY:-}" ]; then
    exec mono "$exe" ${file:+"$file"}
else
    exec xvfb-run -a -s "-screen 0 1280x800x24" mono "$exe" ${file:+"$file"}
fi
