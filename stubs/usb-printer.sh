#!/bin/bash
# Stand-in for the USB label printer, which is a device: a FIFO for each printer id that the
# program opens, in the device folder; every job written to one is saved as <id>-<n>.bin in the
# output folder, and its size is printed.
# Usage: stubs/usb-printer.sh [device folder, default /dev/usb] [output folder, default .]
dev=${1:-/dev/usb}
out=${2:-.}
ids="09c5_0588 08c5_0306 04a9_5750"
mkdir -p "$dev" "$out"
trap exit INT TERM
trap 'for id in $ids; do rm -f "$dev/$id"; done; kill 0' EXIT
for id in $ids; do
    rm -f "$dev/$id"
    mkfifo "$dev/$id"
    (
        n=0
        while true; do
            n=$((n + 1))
            cat "$dev/$id" > "$out/$id-$n.bin"
            echo "$id: job $n, $(stat -c %s "$out/$id-$n.bin") bytes"
        done
    ) &
done
wait
