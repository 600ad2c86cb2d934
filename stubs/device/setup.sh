#!/usr/bin/env bash
# Sets this machine up as the stand-in printer device (run as root; safe to run again):
# the native libraries at the paths the code loads, the libc paths, /etc/version, /dev/fb0,
# /dev/buttons (a FIFO held open) and the sample project and settings under /home/user.
#   PRINTER_FIRMWARE  firmware written to /etc/version (default V10.17.0)
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)

mkdir -p /system/usr/lib
for lib in evas idlprinter websupport syshealthmgr; do
  gcc -shared -fPIC -O2 -o "/system/usr/lib/lib$lib.so" "$HERE/$lib.c"
done
gcc -shared -fPIC -O2 -o /system/usr/lib/libimage.so.0.0.0 "$HERE/image.c"

libc=$(gcc -print-file-name=libc.so.6)
libc=$(readlink -f "$libc")
[ -f "$libc" ] || libc=$(readlink -f "/lib/$(gcc -print-multiarch)/libc.so.6")
for name in libc.so.6 libc-2.10.1.so libdl-2.10.1.so; do
  [ -e "/lib/$name" ] && [ ! -L "/lib/$name" ] || ln -sfn "$libc" "/lib/$name"
done

echo "${PRINTER_FIRMWARE:-V10.17.0}" > /etc/version

[ -e /dev/fb0 ] || head -c 460800 /dev/zero > /dev/fb0

[ -p /dev/buttons ] || { rm -f /dev/buttons; mkfifo /dev/buttons; }
pidfile=/run/device-buttons-holder.pid
# /run outlives a reboot and /dev does not: a pid counts only while it holds this /dev/buttons
if [ "$(readlink "/proc/$(cat "$pidfile" 2>/dev/null)/fd/3" 2>/dev/null)" != /dev/buttons ]; then
  setsid bash -c 'exec 3<>/dev/buttons; exec sleep infinity' </dev/null >/dev/null 2>&1 &
  echo $! > "$pidfile"
fi
# drop key presses nobody read
dd if=/dev/buttons iflag=nonblock of=/dev/null 2>/dev/null || true

mkdir -p /home/user/.sp
[ -f /home/user/.sp/project.xml ] || cp "$HERE/project.xml" /home/user/.sp/project.xml
[ -f /home/user/.sp_settings.xml ] || cp "$HERE/settings.xml" /home/user/.sp_settings.xml
echo "device stand-in ready"
