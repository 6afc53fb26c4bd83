#!/bin/sh
# Sets up the stand-ins beside the program in DIR, on Linux (README): the LD_PRELOAD library for
# the module's port, devcon_x64.exe, ublox/FlashTool.exe and the module stand-in, the .bat files
# the program writes, with their run bit, and the kernel's handing of .bat files to /bin/sh
# (needs root). Run by the build.
set -e
dir=$1
here=$(dirname "$0")
gcc -shared -fPIC -O2 -o "$dir/libptyfix.so" "$here/ptyfix.c" -ldl
mkdir -p "$dir/ublox"
cp "$here/devcon_x64.exe" "$here/ublox_module.py" "$dir/"
cp "$here/ublox/FlashTool.exe" "$dir/ublox/"
for bat in "$dir/devcon.bat" "$dir/ublox/upgrade_wifi.bat"; do
    [ -e "$bat" ] || : > "$bat"
    chmod +x "$bat"
done
mountpoint -q /proc/sys/fs/binfmt_misc || mount -t binfmt_misc binfmt_misc /proc/sys/fs/binfmt_misc
[ -e /proc/sys/fs/binfmt_misc/bat ] || echo ':bat:E::bat::/bin/sh:' > /proc/sys/fs/binfmt_misc/register
