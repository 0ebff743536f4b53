#!/bin/bash
# Stand-in for the oven on its serial line: a socat pty pair (/tmp/ttyOven for the program,
# /tmp/ttyOvenDevice for the oven) and the OvenDevice Modbus server on it, until stopped.
here="$(cd "$(dirname "$0")" && pwd)"
dll="$here/OvenDevice/bin/Debug/net10.0/OvenDevice.dll"
[ -f "$dll" ] || dotnet build "$here/OvenDevice" -nologo -v q > /dev/null || exit 1
rm -f /tmp/ttyOven /tmp/ttyOvenDevice                                   # Links left by a killed socat
socat pty,rawer,link=/tmp/ttyOven pty,rawer,link=/tmp/ttyOvenDevice &
socat=$!
trap 'kill $socat $device 2> /dev/null; wait' EXIT
trap 'exit 130' INT
trap 'exit 143' TERM
while [ ! -e /tmp/ttyOven ] || [ ! -e /tmp/ttyOvenDevice ]; do
    kill -0 $socat 2> /dev/null || exit 1                                # socat failed
    sleep 0.1
done
# In the background and waited for, so that a signal to this script stops both at once.
dotnet "$dll" /tmp/ttyOvenDevice &
device=$!
wait $device
