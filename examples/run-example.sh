#!/usr/bin/env bash
# Starts two scale stand-ins (bPro on 9101, torvaTor on 9102), runs the example against the sample data
# in examples/ScaleAgentExample/Data/Input, then stops the stand-ins. Pass --window to show the progress dialog.
set -eu
cd "$(dirname "$0")/.."
dotnet build GarsaVik.slnx > /dev/null
sim=stubs/ScaleSimulator/bin/Debug/net48/ScaleSimulator.exe
mono "$sim" 9101 bPro & one=$!
mono "$sim" 9102 torvaTor & two=$!
trap 'kill $one $two' EXIT
sleep 2
cd examples/ScaleAgentExample/bin/Debug/net48
rm -rf Data/Output
if [ "${1:-}" = "--window" ]; then
  xvfb-run -a env MONO_IOMAP=all mono ScaleAgentExample.exe --window
else
  MONO_IOMAP=all mono ScaleAgentExample.exe
fi
ls Data/Output
