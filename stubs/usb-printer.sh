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
trap 'kill $(jobs -p) 2>/dev/null; for id in $ids; do rm -f "$dev/$id"; done' EXIT
for id in $ids; do
    rm -f "$dev/$id"
    mkfifo "$dev/$id"
    (
        trap 'kill $reader 2>/dev/null; exit' TERM
        n=0
        while true; do
            n=$((n + 1))
            cat "$dev/$id" > "$out/.$id.part" &
            reader=$!
            wait $reader
            mv "$out/.$id.part" "$out/$id-$n.bin"
            echo "$id: job $n, $(stat -c %s "$out/$id-$n.bin") bytes"
        done
    ) &
done
wait
