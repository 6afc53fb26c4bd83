#!/usr/bin/env python3
# Stand-in for the u-blox NINA-W151 Wi-Fi module on the terminal's USB virtual COM port.
# It keeps the master side of a pseudo-terminal and links its slave as PORT in the current
# directory, where Mono opens a port name such as COM7. It answers "at" (OK, then "+STARTUP"
# about 2 s later) and "at+gmr" (its version), and takes a new image through
# "at+flash=<length>" followed by the image's bytes (see ublox/FlashTool.exe): it then restarts
# with the image's first line as its version. It stops when its link is removed
# (devcon_x64.exe remove).
# Usage: ublox_module.py PORT VERSION
import os, pty, select, signal, sys, time, tty

port, version = sys.argv[1], sys.argv[2]
master, slave = pty.openpty()
tty.setraw(slave)
link, target = os.path.abspath(port), os.ttyname(slave)
if os.path.lexists(link):
    os.remove(link)
os.symlink(target, link)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))


def send(text):
    os.write(master, text.encode('latin-1'))


def linked():
    return os.path.islink(link) and os.readlink(link) == target


received, image, image_length, startup_at = b'', None, 0, None
send('\r\n+STARTUP\r\n')  # the start-up line waits in the port until it is read
try:
    while linked():
        if startup_at and time.time() >= startup_at:
            send('+STARTUP\r\n')
            startup_at = None
        if not select.select([master], [], [], 0.1)[0]:
            continue
        received += os.read(master, 65536)
        while received:
            if image is not None:
                taken = received[:image_length - len(image)]
                image, received = image + taken, received[len(taken):]
                if len(image) < image_length:
                    break
                version = image.split(b'\n')[0].decode('latin-1').strip()
                image = None
                send('OK\r\n')
                startup_at = time.time() + 1  # restart with the new image
                continue
            if b'\r' not in received:
                break
            line, received = received.split(b'\r', 1)
            command = line.decode('latin-1').strip()
            reply = command + '\r\r\n'
            if command.lower() == 'at':
                reply += 'OK\r\n'
                startup_at = time.time() + 2
            elif command.lower() == 'at+gmr':
                reply += '"' + version + '"\r\nOK\r\n'
            elif command.lower().startswith('at+flash=') and command[9:].isdigit():
                image, image_length = b'', int(command[9:])
                reply += 'OK\r\n'
            elif command:
                reply += 'ERROR\r\n'
            send(reply)
finally:
    if linked():
        os.remove(link)
