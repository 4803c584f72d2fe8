#!/usr/bin/env bash
# Stand-in for the display unit (RDU) on a serial port. Runs a command inside a private mount
# namespace where /sys/class/tty lists only ttyUSB0 and /dev/ttyUSB0 is a pseudo-terminal whose
# other end RDUStandIn answers, so the logger finds that port and never the machine's own.
# Usage (as root): stubs/rdu-standin.sh [name=value ...] -- command [args ...]
# The name=value pairs go to RDUStandIn (see stubs/RDUStandIn/Program.cs).
set -u
here=$(cd "$(dirname "$0")" && pwd)
if [ "${RDU_INSIDE:-}" != 1 ]; then
  exec env RDU_INSIDE=1 unshare -m --propagation private bash "$0" "$@"
fi
standin=()
while [ $# -gt 0 ] && [ "$1" != "--" ]; do standin+=("$1"); shift; done
[ $# -gt 0 ] && shift
pty=/tmp/rdu.$$
mount -t tmpfs none /sys/class/tty
mkdir -p /sys/class/tty/ttyUSB0/device/tty
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link=$pty &
socat_pid=$!
while [ ! -e $pty ] || [ ! -e /dev/ttyUSB0 ]; do sleep 0.1; done
dotnet "$here/RDUStandIn/bin/RDUStandIn.dll" pty=$pty "${standin[@]}" &
standin_pid=$!
trap 'kill $standin_pid $socat_pid 2>/dev/null; wait $socat_pid 2>/dev/null' EXIT
RDU_INSIDE= LD_PRELOAD="$here/ptymodem.so" "$@"
