#!/bin/bash
# Installs what is missing, builds every project and runs the tests.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null 2>&1 || ! command -v xvfb-run >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi
dotnet build tests/DravoTec.WinForms.Annotation.Tests
dotnet build example/AnnotationExample
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
log=$(mktemp)
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/DravoTec.WinForms.Annotation.Tests/bin/Debug/net48/DravoTec.WinForms.Annotation.Tests.dll -parallel none 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\),.*/\1 \2 \3/p' "$log" |
    while read -r total errors failed; do echo "$((total - errors - failed)) passed, $((errors + failed)) failed"; done
rm -f "$log"
exit "$status"
