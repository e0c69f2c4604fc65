#!/usr/bin/env bash
# The test command: installs what is missing, builds the program, the stand-ins and the tests,
# then runs the tests under a new Xvfb display with a window manager (SendKeys and the keypad
# need an active window). The display is wide enough that the pay form's centring offset passes
# a thousand pixels.
set -euo pipefail
cd "$(dirname "$0")/.."
need=""
for p in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth openbox xdotool libssl-dev make gcc; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need
fi
make -C stubs
dotnet build stubs/PayServer
dotnet build tests/dorredex.Tests
xvfb-run -a -s "-screen 0 3200x1200x24" bash -c '
  openbox >/dev/null 2>&1 &
  sleep 1
  MONO_IOMAP=all mono tests/dorredex.Tests/bin/Debug/net48/dorredex.Tests.exe'
