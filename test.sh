#!/usr/bin/env bash
# Builds the program and its tests, and runs the tests with Mono in a virtual display.
set -e
cd "$(dirname "$0")"
dotnet build tests -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The tests keep their settings, favourites and file associations (Mono's registry) in a folder of
# their own
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
HOME=$home MONO_REGISTRY_PATH=$home/registry xvfb-run -a -s "-screen 0 1280x800x24" mono "$runner" \
    tests/bin/Release/net48/FractalGenerator.Tests.dll -noappdomain -parallel none
