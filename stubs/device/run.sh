#!/usr/bin/env bash
# Runs a command on the stand-in device: in a private mount namespace with a tmpfs on
# /sys/bus/hid/devices holding one scanner, whose tty /dev/$SCANNER_TTY (default ttyScanner0) is a
# FIFO held open. A scan: printf 'CODE\r\n' > /dev/ttyScanner0
#   PRIVATE_HOME=1  also puts a tmpfs on /home/user with the sample project and settings (tests)
# Run stubs/device/setup.sh first.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
export SCANNER_TTY=${SCANNER_TTY:-ttyScanner0}
exec unshare -m bash -c '
  set -euo pipefail
  devices=/sys/bus/hid/devices
  mount -t tmpfs scanner "$devices"
  dev="$devices/0003:0C2E:0B61.0001"
  mkdir -p "$dev/tty:$SCANNER_TTY"
  printf "DRIVER=hid-generic\nHID_ID=0003:00000C2E:00000B61\nHID_NAME=Barcode Scanner\nHID_PHYS=usb-0000:00:1d.0-1/input0\n" > "$dev/uevent"
  fifo="/dev/$SCANNER_TTY"
  [ -p "$fifo" ] || { rm -f "$fifo"; mkfifo "$fifo"; }
  exec 3<>"$fifo"
  dd if="$fifo" iflag=nonblock of=/dev/null 2>/dev/null || true
  dd if=/dev/buttons iflag=nonblock of=/dev/null 2>/dev/null || true
  if [ "${PRIVATE_HOME:-}" = 1 ]; then
    mount -t tmpfs home /home/user
    mkdir -p /home/user/.sp
    cp "$0/project.xml" /home/user/.sp/project.xml
    cp "$0/settings.xml" /home/user/.sp_settings.xml
  fi
  shift
  exec "$@"
' "$HERE" _ "$@"
