#!/bin/sh
# Example executable installer: writes a file into the install folder given as its argument.
mkdir -p "$1" && echo "Orion Tools" > "$1/tools.txt"
