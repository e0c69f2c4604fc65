#!/usr/bin/env bash
# Starts the program on this desktop as the till does, with the stand-ins: builds it, puts
# libkernel32.so and libLibBarcodePay.so beside the executable, writes the sample DorreDex.ini
# there, starts the pay server stand-in and runs dorredex.exe with its four arguments.
# Settings: MERCHANT_ID, MERCHANT_KEY, FREE_LIMIT (the stand-in's password-free limit) and INI
# (the DorreDex.ini to start with; src/DorreDex.ini, a sale of 12.50, when unset).
set -euo pipefail
cd "$(dirname "$0")/.."
MERCHANT_ID=${MERCHANT_ID:-2088000000000001}
MERCHANT_KEY=${MERCHANT_KEY:-testkey}
FREE_LIMIT=${FREE_LIMIT:-100}
INI=${INI:-src/DorreDex.ini}
out=src/bin/Debug/net48
make -C stubs
dotnet build src
dotnet build stubs/PayServer
cp stubs/bin/*.so "$out/"
cp "$INI" "$out/DorreDex.ini"
dotnet stubs/PayServer/bin/Debug/net10.0/PayServer.dll "$MERCHANT_ID" "$MERCHANT_KEY" "$FREE_LIMIT" &
server=$!
trap 'kill $server' EXIT
sleep 2
(cd "$out" && MONO_IOMAP=all mono dorredex.exe 127.0.0.1 "$MERCHANT_ID" "$MERCHANT_KEY" 00000001)
cat "$out/DorreDex.ini"
