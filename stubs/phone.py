#!/usr/bin/env python3
"""Stand-in for the phone app, which is another program: connects to the tray program on
loopback (TCP 8889), sends the DeviceConnection frame, then sends each line typed on stdin as a
frame (e.g. {"Type":"ClipboardSync","Content":"hi"}) and prints every frame it receives.
A frame is a 4-byte little-endian length followed by UTF-8 text."""
import json, os, socket, struct, sys, threading

def send(sock, text):
    data = text.encode()
    sock.sendall(struct.pack("<i", len(data)) + data)

def receive(sock):
    while True:
        head = sock.recv(4, socket.MSG_WAITALL)
        if len(head) < 4:
            print("-- disconnected", flush=True)
            os._exit(0)
        print("<-", sock.recv(struct.unpack("<i", head)[0], socket.MSG_WAITALL).decode(), flush=True)

sock = socket.create_connection((sys.argv[1] if len(sys.argv) > 1 else "127.0.0.1", 8889))
send(sock, json.dumps({"deviceName": "Phone stand-in", "deviceId": "phone-stand-in", "ipAddress": "127.0.0.1",
                       "androidVersion": "14", "appVersion": "1.0", "hostname": socket.gethostname(),
                       "macAddress": "00:00:00:00:00:00"}))
threading.Thread(target=receive, args=(sock,), daemon=True).start()
for line in sys.stdin:
    if line.strip():
        send(sock, line.strip())
sock.close()
