#!/bin/sh
# Makes the example package: the .idt tables in this folder, with files/ as its embedded cabinet.
set -e
out=$(realpath -m "${1:-example.msi}")
mkdir -p "$(dirname "$out")"
cd "$(dirname "$0")"
(cd files && gcab -c "$out.cab" *)
rm -f "$out"
msibuild "$out" -i *.idt -a data.cab "$out.cab"
rm "$out.cab"
