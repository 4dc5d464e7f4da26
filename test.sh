#!/usr/bin/env bash
# Builds SystemCore and the tests, starts the stand-ins the tests use, runs the tests under Mono,
# and stops the stand-ins.
set -e
cd "$(dirname "$0")"
make -s -C stubs/serial
serial=$(mktemp -d)/serial
stubs/serial/serial.sh start "$serial"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 stubs/sqlserver/tds.py "$port" "$(dirname "$serial")/stand-in.db" &
sqlserver=$!
trap 'kill $sqlserver; stubs/serial/serial.sh stop "$serial"; rm -rf "$(dirname "$serial")"' EXIT
export SERIAL_PORT_A=$serial/ttyA SERIAL_PORT_B=$serial/ttyB
export SQLSERVER_CONNECTION="Data Source=127.0.0.1,$port;Initial Catalog=test;User ID=sa;Password=x;Connect Timeout=5"
LD_PRELOAD=$PWD/stubs/serial/libptyioctl.so dotnet test tests/SystemCore.Tests.csproj "$@"
