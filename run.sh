#!/bin/sh
# Starts the example; builds it first when needed.
set -e
cd "$(dirname "$0")"
exe=example/AnnotationExample/bin/Debug/net48/AnnotationExample.exe
if [ ! -f "$exe" ] || [ -n "$(find src stubs example -newer "$exe" -name '*.cs' -o -newer "$exe" -name '*.resx' | head -1)" ]; then
    dotnet build example/AnnotationExample
fi
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a mono "$exe"
fi
exec mono "$exe"
