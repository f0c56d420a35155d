#!/usr/bin/env bash
# Builds and starts the program; the optional argument is a settings file to open. Without a
# display the window opens in a virtual one.
set -e
file=${1:+$(realpath "$1")}
cd "$(dirname "$0")"
dotnet build src -c Release -nologo -v q
exe=src/bin/Release/net48/FractalGenerator.exe

# The stand-in browser becomes the default one (HKEY_CLASSES_ROOT\HTTP\shell\open\command in
# Mono's registry); Util.GetDefaultBrowser lowercases the command and cuts it after ".exe"
browser=/tmp/fractalgenerator/browser.exe
mkdir -p "$(dirname "$browser")"
cp stubs/browser.sh "$browser"
command="${MONO_REGISTRY_PATH:-/etc/mono/registry}/ClassesRoot/http/shell/open/command"
mkdir -p "$command"
printf '<values>\n<value name=""\ntype="string">&quot;%s&quot; &quot;%%1&quot;</value>\n</values>\n' "$browser" > "$command/values.xml"

if [ -n "${DISPLAY:-}" ]; then
    exec mono "$exe" ${file:+"$file"}
else
    exec xvfb-run -a -s "-screen 0 1280x800x24" mono "$exe" ${file:+"$file"}
fi
