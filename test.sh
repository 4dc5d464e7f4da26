#!/usr/bin/env bash
# Builds SystemCore and the tests, starts the stand-ins the tests use, runs the tests under Mono,
# and stops the stand-ins.
set -e
cd "$(dirname "$0")"
make -s -C stubs/serial
serial=$(mktemp -d)/serial
stubs/serial/serial.sh start "$serial"
trap 'stubs/serial/serial.sh stop "$serial"' EXIT
export SERIAL_PORT_A=$serial/ttyA SERIAL_PORT_B=$serial/ttyB
LD_PRELOAD=$PWD/stubs/serial/libptyioctl.so dotnet test tests/SystemCore.Tests.csproj
