#!/usr/bin/env python3
"""Stand-in for the NNCL device, which is hardware these machines lack.
Opens a pseudo-terminal and links its slave at the path given (say /tmp/ttyNNCL),
for NNCLtool to open as its serial port. Each SLIP frame written to it is answered
with one SLIP frame of the same bytes in reverse order; with --silent it never answers.
Runs until it is killed.  Usage: nncl_device.py LINK [--silent]"""
import os, pty, sys, tty

END, ESC, ESC_END, ESC_ESC = 0xC0, 0xDB, 0xDC, 0xDD

def encode(data):
    out = bytearray([END])
    for b in data:
        out += {END: bytes([ESC, ESC_END]), ESC: bytes([ESC, ESC_ESC])}.get(b, bytes([b]))
    return bytes(out + bytes([END]))

master, slave = pty.openpty()
tty.setraw(slave)
link = sys.argv[1]
if os.path.lexists(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)
frame, esc = bytearray(), False
while True:
    for b in os.read(master, 4096):
        if b == END:
            if frame and "--silent" not in sys.argv:
                os.write(master, encode(frame[::-1]))
            frame = bytearray()
        elif esc:
            frame.append({ESC_END: END, ESC_ESC: ESC}.get(b, b))
            esc = False
        elif b == ESC:
            esc = True
        else:
            frame.append(b)
