#!/usr/bin/env bash
# Builds both programs into bin/, the stand-ins in stubs/, and the test projects.
set -e
cd "$(dirname "$0")"
dotnet build TEDDataLogger -c Release
dotnet build TEDViewer -c Release
dotnet build stubs/RDUStandIn -c Release
dotnet build stubs/TEDWatcher -c Release
gcc -shared -fPIC -O2 -o stubs/ptymodem.so stubs/ptymodem.c -ldl
gcc -shared -fPIC -O2 -o bin/FTD2XX.dll stubs/ftd2xx.c
dotnet build Tests/TEDDataLoggerTests -c Release
dotnet build Tests/TEDViewerTests -c Release
