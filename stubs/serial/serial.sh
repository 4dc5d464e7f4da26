#!/usr/bin/env bash
# Serial device stand-in, part 1 of 2: socat joins two pseudo terminals as a null-modem cable,
# linked at DIR/ttyA and DIR/ttyB; what one end writes, the other reads. Part 2 is libptyioctl.so,
# preloaded so that Mono's SerialPort can open a pseudo terminal.
#   serial.sh start DIR    starts the cable (socat's pid in DIR/socat.pid)
#   serial.sh stop DIR     stops it
set -e
dir=$2
case "$1" in
start)
    mkdir -p "$dir"
    socat pty,raw,echo=0,link="$dir/ttyA" pty,raw,echo=0,link="$dir/ttyB" &
    echo $! > "$dir/socat.pid"
    for _ in $(seq 50); do [ -e "$dir/ttyA" ] && [ -e "$dir/ttyB" ] && exit 0; sleep 0.1; done
    echo "serial.sh: socat did not make $dir/ttyA and $dir/ttyB" >&2; exit 1 ;;
stop)
    kill "$(cat "$dir/socat.pid")" 2>/dev/null || true
    rm -rf "$dir" ;;
esac
