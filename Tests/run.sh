#!/usr/bin/env bash
# Runs both programs' tests, each inside the display-unit stand-in. Build first: bash build.sh
set -e
cd "$(dirname "$0")/.."
stubs/rdu-standin.sh kw=1.5 vrms=120.5 rate=0.1234 dlr=0.18 answers=3 -- \
  dotnet test Tests/TEDDataLoggerTests -c Release --no-build --filter "FullyQualifiedName!~D2XX"
# The start once more, reading the RDU through the D2XX driver stand-in.
cp bin/FTD2XX.dll Tests/TEDDataLoggerTests/bin/Release/net10.0/
stubs/rdu-standin.sh kw=1.5 vrms=120.5 rate=0.1234 dlr=0.18 answers=3 -- \
  env TED_D2XX=1 dotnet test Tests/TEDDataLoggerTests -c Release --no-build --filter "FullyQualifiedName~D2XX"
# The viewer starts the logger from its own folder, as an install has them.
viewer=Tests/TEDViewerTests/bin/Release/net48
cp -rn bin/. $viewer/
stubs/rdu-standin.sh kw=1.5 vrms=120.5 rate=0.1234 dlr=0.18 -- \
  xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  $viewer/TEDViewerTests.dll -noappdomain -parallel none
