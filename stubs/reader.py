#!/usr/bin/env python3
"""Stand-in for the cartridge reader, a device this machine does not have.

Plays the reader of ../shared/reader-protocol.md on a pseudo-terminal linked as /dev/ttyACM0,
answering from a cartridge image and its RAM. Mono opens the link only with stubs/libttyshim.so
preloaded (see stubs/ttyshim.c).

Usage: reader.py [image.gb [ram.sav]]   (no image: an empty slot, every byte reads 0)
"""
import os
import pty
import signal
import sys
import tty

LINK = "/dev/ttyACM0"
VERSION = "stand-in 1.0"
ROM_BANK = 16384
RAM_BANK = 8192
MBC2_CELLS = 512


class Cartridge:
    def __init__(self, image=b"", sav=b""):
        self.rom = image
        if self.byte(0x147) in (0x05, 0x06):
            self.ram = bytearray(MBC2_CELLS)
        else:
            self.ram = bytearray(self.ram_banks() * RAM_BANK)
        self.ram[:len(sav)] = sav[:len(self.ram)]

    def byte(self, address):
        return self.rom[address] if address < len(self.rom) else 0

    def rom_banks(self):
        code = self.byte(0x148)
        return {0x52: 72, 0x53: 80, 0x54: 96}.get(code, 2 << code if code <= 8 else 0)

    def ram_banks(self):
        return {0x02: 1, 0x03: 4, 0x04: 16, 0x05: 8}.get(self.byte(0x149), 0)

    def rom_bank(self, bank):
        data = self.rom[bank * ROM_BANK:(bank + 1) * ROM_BANK]
        return data + bytes(ROM_BANK - len(data))

    def ram_lines(self, start, count, mask=0xFF):
        data = self.ram[start:start + count]
        data += bytes(count - len(data))
        return "".join("%d\r\n" % (value & mask) for value in data) + "+++\r\n"

    def write_ram_bank(self, bank, data):
        start = bank * RAM_BANK
        if start < len(self.ram):
            end = min(len(self.ram), start + RAM_BANK)
            self.ram[start:end] = data[:end - start]

    def answer(self, line):
        """The reply to one command line, as bytes; None for a line the reader does not know."""
        name, _, argument = line.partition("=")
        try:
            if name == "VERSION":
                return ("+VERSION=%s\r\n" % VERSION).encode()
            if name == "READBYTE":
                return ("+READBYTE=%d\r\n" % self.byte(int(argument))).encode()
            if name == "GETROMBANKS":
                return ("+GETROMBANKS=%d\r\n" % self.rom_banks()).encode()
            if name == "DUMPROMBANK":
                return self.rom_bank(int(argument))
            if name == "GETRAMBANKS":
                return ("+GETRAMBANKS=%d\r\n" % self.ram_banks()).encode()
            if name == "DUMPRAMBANK":
                return self.ram_lines(int(argument) * RAM_BANK, RAM_BANK).encode()
            if name == "DUMPRAMMBC2":
                return self.ram_lines(0, MBC2_CELLS, 0x0F).encode()
        except ValueError:
            pass
        return None


def serve(cartridge, port):
    """Reads commands from the port end of the pseudo-terminal and writes the answers back."""
    pending = b""
    write_bank, write_data = None, b""
    while True:
        pending += os.read(port, 65536)
        while pending:
            if write_bank is not None:
                take = RAM_BANK - len(write_data)
                write_data += pending[:take]
                pending = pending[take:]
                if len(write_data) == RAM_BANK:
                    cartridge.write_ram_bank(write_bank, write_data)
                    write_bank, write_data = None, b""
                continue
            line, found, rest = pending.partition(b"\r")
            if not found:
                break
            pending = rest
            text = line.decode("ascii", "replace").strip()
            if text.startswith("WRITERAMBANK="):
                try:
                    write_bank = int(text.partition("=")[2])
                except ValueError:
                    pass
                continue
            reply = cartridge.answer(text)
            while reply:
                reply = reply[os.write(port, reply):]


def main(arguments):
    image = open(arguments[0], "rb").read() if arguments else b""
    sav = open(arguments[1], "rb").read() if len(arguments) > 1 else b""
    cartridge = Cartridge(image, sav)

    port, device = pty.openpty()
    tty.setraw(device)
    if os.path.islink(LINK):
        os.unlink(LINK)
    os.symlink(os.ttyname(device), LINK)
    signal.signal(signal.SIGTERM, lambda signum, frame: sys.exit(0))
    print("reader stand-in on %s (%s)" % (LINK, os.ttyname(device)), flush=True)
    try:
        serve(cartridge, port)
    except KeyboardInterrupt:
        pass
    finally:
        os.unlink(LINK)


if __name__ == "__main__":
    main(sys.argv[1:])
