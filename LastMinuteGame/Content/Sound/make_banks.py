"""
Writes the silent placeholder XACT banks that XACTSoundControler loads: Sounds.xgs (one category),
Wave Bank.xwb (one short silent 16-bit PCM wave) and Sound Bank.xsb (one simple cue per name in
CUES, all playing that wave). Run from any folder: python3 make_banks.py
"""
import os
import struct

CUES = ["Bonus_pickup", "Food_Disposer", "Minigame_ok", "Minigame_fail", "Minigame_succes",
        "Stove_amb", "Walking", "Pickup_food2", "Trap_trigger1", "Trap_placed", "Drop_food",
        "RoundEnding", "MenuTheme", "NightTheme", "RoundEnd", "GameOver", "DayTheme"]
WAVE_BANK = b"Wave Bank"
RATE = 22050
SILENCE = bytes(2 * RATE // 10)  # 0.1 s of 16-bit mono silence
HERE = os.path.dirname(os.path.abspath(__file__))


def name64(name):
    return name.ljust(64, b"\0")


def xgs():
    # Header (77 bytes): magic, tool/format version, crc, time, platform, counts, then offsets.
    cat_names = b"Default\0"
    cats_at = 77
    names_at = cats_at + 10
    end = names_at + len(cat_names)
    head = struct.pack("<4sHHHIIB", b"XGSF", 0, 42, 0, 0, 0, 1)
    head += struct.pack("<7H", 1, 0, 0, 0, 0, 0, 0)  # categories, variables, ?, ?, rpc, dsp presets, dsp params
    head += struct.pack("<11I", cats_at, end, 0, 0, 0, 0, names_at, end, end, end, end)
    # Category: no instance limit (255), no fades, flags, volume 0 dB (0xb4), public.
    cat = struct.pack("<BHHBHBB", 255, 0, 0, 0, 0, 0xB4, 2)
    return head + cat + cat_names


def xwb():
    # Header: magic, version 46, header version 44, five segments (offset, length).
    data_at = 52
    meta_at = data_at + 96
    wave_at = meta_at + 24
    head = struct.pack("<4sII", b"WBND", 46, 44)
    head += struct.pack("<10I", data_at, 96, meta_at, 24, 0, 0, 0, 0, wave_at, len(SILENCE))
    # Bank data: flags, one entry, internal name, metadata size 24, no names, alignment, compact format, build time.
    bank = struct.pack("<II64sIIIIQ", 0, 1, name64(WAVE_BANK), 24, 0, 4, 0, 0)
    # Mini wave format: PCM (0), 1 channel, rate, block align 2, 16 bits.
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    entry = struct.pack("<IIIIII", 0, fmt, 0, len(SILENCE), 0, 0)
    return head + bank + entry + SILENCE


def xsb():
    names = b"".join(c.encode() + b"\0" for c in CUES)
    n = len(CUES)
    wb_at = 74 + 64
    names_at = wb_at + 64
    cues_at = names_at + len(names)
    sound_at = cues_at + 5 * n
    end = sound_at + 12
    head = struct.pack("<4sHHHIIB", b"SDBK", 0, 43, 0, 0, 0, 1)
    # Simple cues, complex cues, ?, total cues, wave banks, sounds, cue name table length, ?
    head += struct.pack("<HHHHBHHH", n, 0, 0, n, 1, 1, len(names), 0)
    # Offsets: simple cues, complex cues, cue names, ?, variation tables, ?, wave bank names,
    # cue name hash table, cue name hash values, sounds.
    head += struct.pack("<10I", cues_at, end, names_at, end, end, end, wb_at, end, end, sound_at)
    cues = b"".join(struct.pack("<BI", 0, sound_at) for _ in CUES)
    # Simple sound: flags 0, category 0, volume 0 dB, pitch 0, priority, entry length, track 0, wave bank 0.
    sound = struct.pack("<BHBhBHHB", 0, 0, 0xB4, 0, 0, 12, 0, 0)
    return head + name64(b"Sound Bank") + name64(WAVE_BANK) + names + cues + sound


for file, data in (("Sounds.xgs", xgs()), ("Wave Bank.xwb", xwb()), ("Sound Bank.xsb", xsb())):
    with open(os.path.join(HERE, file), "wb") as f:
        f.write(data)
