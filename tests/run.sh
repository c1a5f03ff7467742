#!/bin/sh
# Builds the program, the blog-server stand-in and the tests, then runs the tests under Xvfb
# with openbox (Mono's SendKeys needs an active window).
set -e
cd "$(dirname "$0")/.."
dotnet build tests/tests.csproj -nologo -v q
xvfb-run -a -s "-screen 0 1280x1024x24" sh -c 'openbox >/dev/null 2>&1 & sleep 1; mono tests/bin/Debug/net48/tests.exe'
