#!/usr/bin/env python3
# Writes avatar.xnb (DesktopGL XNB v5) for CustomAvatarAnimation.CustomAvatarAnimationDataReader:
# a 60 s clip: every one of the 71 bones near identity at 0 s, the root bobbing every 2 s, one neutral expression.
import math, os, struct

TICKS = 10000000
BONES = 71
LENGTH = 60

def s7(n):
    out = b''
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80]); n >>= 7
    return out + bytes([n])

def string(s):
    b = s.encode('utf-8'); return s7(len(b)) + b

def keyframe(bone, t, angle, y):
    c, s = math.cos(angle), math.sin(angle)
    m = (c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, y, 0, 1)
    return struct.pack('<iq16f', bone, int(t * TICKS), *m)

frames = [keyframe(b, 0, 0.02 * math.sin(b), 0) for b in range(BONES)]
frames += [keyframe(0, t, 0, 0.03 * math.sin(t * 1.3)) for t in range(2, LENGTH + 1, 2)]
data = string('avatar') + struct.pack('<q', LENGTH * TICKS) + struct.pack('<i', len(frames)) + b''.join(frames)
data += struct.pack('<i', 1) + struct.pack('<q', 0) + bytes(5)

body = s7(1) + string('CustomAvatarAnimation.CustomAvatarAnimationDataReader, AvatarFighter') + struct.pack('<i', 0)
body += s7(0) + s7(1) + data
xnb = b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(body)) + body
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'avatar.xnb'), 'wb') as f:
    f.write(xnb)
