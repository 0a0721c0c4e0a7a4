#!/usr/bin/env bash
# Launcher for the reader stand-in (a device stand-in, not the real reader): starts reader.py on
# /dev/ttyUSB9 with the records file RECORDS, runs COMMAND where SerialPort.GetPortNames() lists
# that port, then stops the stand-in. Needs root (unshare -m, mount).
# usage: stubs/reader.sh RECORDS COMMAND...
set -e
[ $# -ge 2 ] || { echo "usage: $0 RECORDS COMMAND..." >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
records=$1; shift
python3 "$here/reader.py" "$records" &
reader=$!
trap 'kill $reader 2>/dev/null; wait $reader 2>/dev/null || true' EXIT
for _ in $(seq 50); do [ -e /dev/ttyUSB9 ] && break; sleep 0.1; done
# .NET lists only ports that have /sys/class/tty/<name>/device/tty; a tmpfs over /sys/class/tty
# in a private mount namespace gives ttyUSB9 one, for COMMAND alone.
unshare -m sh -c 'mount -t tmpfs none /sys/class/tty && mkdir -p /sys/class/tty/ttyUSB9/device/tty && exec "$@"' sh "$@"
