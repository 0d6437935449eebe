#!/usr/bin/env python3
# Writes placeholder XACT files (sound.xgs, Wave Bank.xwb, Sound Bank.xsb) in the layout MonoGame 3.8.3 reads:
# one category, one wave bank holding one short silent 16-bit PCM wave, and one cue per name in Sound.cs
# (music_* cues loop). Run from anywhere: python3 Content/Audio/make_xact.py
import os, re, struct

here = os.path.dirname(os.path.abspath(__file__))
src = open(os.path.join(here, '../../src/AvatarFighter/Sound.cs')).read()
cues = re.findall(r'"([^"]+)"', src[src.index('cueNames'):src.index('};', src.index('cueNames'))])
BANK, VOL0DB = b'Wave Bank', 180  # 180 = 0 dB in XACT's volume byte


def save(name, data):
    open(os.path.join(here, name), 'wb').write(data)


# sound.xgs: header (77 bytes), then category "Default" and its name
cat = struct.pack('<BHHBHBB', 255, 0, 0, 0, 0, VOL0DB, 0)
names = b'Default\0'
save('sound.xgs', b'XGSF' + struct.pack('<HHHIIB', 46, 42, 0, 0, 0, 1) +
     struct.pack('<7H', 1, 0, 0, 0, 0, 0, 0) +
     struct.pack('<11I', 77, 0, 0, 0, 0, 0, 77 + len(cat), 0, 0, 0, 0) + cat + names)

# Wave Bank.xwb: version 46, 5 segments (bank data, entry metadata, seek tables, names, wave data)
rate, samples = 22050, 2205
wave = bytes(samples * 2)
fmt = 0 | (1 << 2) | (rate << 5) | (2 << 23) | (1 << 31)  # PCM, mono, 16-bit, block align 2
bankdata = struct.pack('<ii64siii', 0, 1, BANK, 24, 0, 0)
meta = struct.pack('<iIiiii', samples << 4, fmt, 0, len(wave), 0, samples)
hdr = 4 + 4 + 4 + 5 * 8
off = [hdr, hdr + len(bankdata), 0, 0, hdr + len(bankdata) + len(meta)]
ln = [len(bankdata), len(meta), 0, 0, len(wave)]
save('Wave Bank.xwb', b'WBND' + struct.pack('<ii', 46, 44) +
     b''.join(struct.pack('<ii', o, l) for o, l in zip(off, ln)) + bankdata + meta + wave)

# Sound Bank.xsb: header (74 bytes), simple cue table, sounds, cue names, wave bank name
nametab = b'\0'.join(c.encode() for c in cues) + b'\0'
simple = struct.pack('<BHBhBHHB', 0, 0, VOL0DB, 0, 0, 12, 0, 0)  # simple sound: track 0 of wave bank 0


def looping(at):  # complex sound with one clip playing track 0 with loop count 255 (forever)
    snd = struct.pack('<BHBhBHB', 1, 0, VOL0DB, 0, 0, 0, 1)
    ev = at + len(snd) + 9
    return snd + struct.pack('<BIHH', VOL0DB, ev, 0, 0) + struct.pack('<BIHBBHBBHH', 1, 1, 0, 0, 0, 0, 0, 255, 0, 0)


table_at = 74
body_at = table_at + 5 * len(cues)
table, body = b'', b''
for c in cues:
    at = body_at + len(body)
    table += struct.pack('<BI', 0, at)
    body += looping(at) if c.startswith('music_') else simple
names_at = body_at + len(body)
bank_at = names_at + len(nametab)
save('Sound Bank.xsb', b'SDBK' + struct.pack('<HHHIIB', 46, 43, 0, 0, 0, 1) +
     struct.pack('<HHHHBHHH', len(cues), 0, 0, len(cues), 1, len(cues), len(nametab), 0) +
     struct.pack('<10I', table_at, 0, names_at, 0, 0, 0, bank_at, 0, 0, 0) +
     table + body + nametab + struct.pack('<64s', BANK))
