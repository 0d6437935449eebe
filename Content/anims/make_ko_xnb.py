#!/usr/bin/env python3
# Writes ko.xnb (DesktopGL XNB v5), the placeholder KO Model: one root bone, no meshes
# (mgcb's Assimp importer does not load on Debian 12 arm64, so the Model is written directly).
import os, struct

reader = b'Microsoft.Xna.Framework.Content.ModelReader'
identity = struct.pack('<16f', 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
# bone count, bone 0 (name: null object, transform), parent none + no children, no meshes, root bone 0, tag null
model = struct.pack('<I', 1) + b'\0' + identity + b'\0' + struct.pack('<Ii', 0, 0) + b'\1' + b'\0'
body = b'\1' + bytes([len(reader)]) + reader + struct.pack('<i', 0) + b'\0' + b'\1' + model
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'ko.xnb'), 'wb') as f:
    f.write(b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(body)) + body)
