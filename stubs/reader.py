#!/usr/bin/env python3
# Stand-in for the answer-clicker reader (base station), a device: not the real reader. It opens
# a pseudo-terminal pair, links the terminal end as /dev/ttyUSB9 and
# answers the library's command frames: 0x2B (time sync) with a 0xB2 reply, 0x1A (query cards)
# with a 0xA1 reply carrying the records of the file given first, each record once.
import os, signal, sys, tty

HEAD_IN, HEAD_OUT = 0x0A, 0x0B
ADDR = 0x01  # this reader's address; it also answers the broadcast address 0xFF


def check(frame):
    """Common.ComCrc: two's complement of the byte sum, over all bytes but the last."""
    return (-sum(frame[:-1])) & 0xFF


def reply(cmd, body):
    frame = bytes([HEAD_OUT, ADDR, len(body) + 2, cmd]) + bytes(body) + b"\0"
    return frame[:-1] + bytes([check(frame)])


def load(path):
    records = []
    with open(path) as f:
        for line in f:
            text = line.split("#", 1)[0].replace(" ", "").strip()
            if text:
                record = bytes.fromhex(text)
                if len(record) != 16:
                    sys.exit(f"{path}: a record is 16 bytes, not {len(record)}: {text}")
                records.append(record)
    return records


def main():
    if len(sys.argv) != 2:
        sys.exit("usage: reader.py RECORDS")
    pending = load(sys.argv[1])
    link = "/dev/ttyUSB9"
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(f"reader: {link} -> {os.ttyname(slave)}, {len(pending)} records", flush=True)
    buf = bytearray()
    try:
        while True:
            buf += os.read(master, 256)
            while True:
                start = buf.find(HEAD_IN)
                if start < 0 or len(buf) < start + 3 or len(buf) < start + 3 + buf[start + 2]:
                    break
                frame = bytes(buf[start:start + 3 + buf[start + 2]])
                if check(frame) != frame[-1]:
                    del buf[:start + 1]
                    continue
                del buf[:start + len(frame)]
                if frame[1] not in (ADDR, 0xFF):
                    continue
                if frame[3] == 0x2B:
                    os.write(master, reply(0xB2, [0x00]))
                elif frame[3] == 0x1A:
                    batch, pending = pending[:15], pending[15:]
                    os.write(master, reply(0xA1, bytes([0x00, len(batch)]) + b"".join(batch)))
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
