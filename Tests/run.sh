#!/usr/bin/env bash
# Runs both programs' tests, each inside the display-unit stand-in. Build first: bash build.sh
set -e
cd "$(dirname "$0")/.."
stubs/rdu-standin.sh kw=1.5 vrms=120.5 rate=0.1234 dlr=0.18 answers=3 -- \
  dotnet test Tests/TEDDataLoggerTests -c Release --no-build
# The viewer starts the logger from its own folder, as an install has them.
viewer=Tests/TEDViewerTests/bin/Release/net48
cp -rn bin/. $viewer/
stubs/rdu-standin.sh kw=1.5 vrms=120.5 rate=0.1234 dlr=0.18 -- \
  xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  $viewer/TEDViewerTests.dll -noappdomain -parallel none
