#!/usr/bin/env python3
"""Stand-in for the SMI bus and its blind/shutter motors, a device these machines lack.

Written from what the program sends and expects (src/Smi/Message.cs, src/Smi/MessageQueue.cs,
the answer handlers in src/EasyMonitor/FormMain.cs) and from shared/SMIBUS.md, the spec.
It opens a pseudo-terminal, links its slave end to LINKPATH (the program opens that path as its
port) and serves the master end like the bus: every byte read is echoed at once, and once a
whole telegram is in (start byte, blocks chained by the follow bit, checksum) the addressed
motors answer. Every answer is computed from the motors' state; nothing is canned.

    python3 stubs/smibus/smibus.py LINKPATH MOTOR [MOTOR ...]

Each MOTOR is manu:type:id:slave, e.g. 2:1:0x00012345:1 (id in hex with 0x, or decimal).
Prints "ready LINKPATH" once the link exists; serves until killed; removes the link on exit.
Standard library only.
"""
import errno
import os
import random
import select
import signal
import sys
import time
import tty

ACK, NACK, STX = 0x18, 0x00, 0xEF
DEGREE = 128  # position counts per degree


class Motor:
    def __init__(self, text):
        manu, typ, ident, slave = text.split(":")
        self.manu, self.type = int(manu, 0), int(typ, 0)
        self.id, self.slave = int(ident, 0) & 0xFFFFFFFF, int(slave, 0)
        if not (1 <= self.manu <= 15 and 0 <= self.type <= 15 and 0 <= self.slave <= 15):
            raise ValueError("bad motor " + text)
        self.on, self.pos, self.pos1, self.pos2 = False, 0, 0, 65535
        self.params = {}  # parameter address -> value written; unwritten: its own address

    def param(self, addr, nbytes):
        return self.params.get(addr, addr) & ((1 << (8 * nbytes)) - 1)


def parse(buf):
    """Split one telegram off buf: (start, [(cmd, length, param)], size), or None if incomplete."""
    if not buf:
        return None
    i, blocks = 1, []
    while True:
        if i >= len(buf):
            return None
        head = buf[i]
        n = (0, 1, 2, 4)[(head >> 5) & 3]
        if i + 1 + n > len(buf):
            return None
        blocks.append((head & 0x1F, n, int.from_bytes(buf[i + 1:i + 1 + n], "big")))
        i += 1 + n
        if not head & 0x80:
            break
    if i >= len(buf):
        return None  # checksum byte not yet in
    return buf[0], blocks, i + 1


def block(cmd, n, value):
    return bytes([cmd | ((3 if n == 4 else n) << 5)]) + value.to_bytes(n, "big")


def with_checksum(data):
    return data + bytes([-sum(data) & 0xFF])


def garbled(length):
    """Collided answers: random bytes, new each time, whose checksum fails."""
    data = bytearray([STX] + [random.randrange(256) for _ in range(max(length, 3) - 1)])
    if sum(data) & 0xFF == 0:
        data[-1] ^= 0x01
    return bytes(data)


def answer(motors, start, blocks):
    """The bytes the bus sends back behind the echo, or b'' for silence."""
    addr, read, std = start & 0x0F, bool(start & 0x20), bool(start & 0x40)
    if start & 0x10:
        targets = [m for m in motors if m.slave == addr]
    else:
        targets = [m for m in motors if addr == 0 or m.manu == addr]
    if blocks[0][:2] == (0x00, 2):  # group key: a bit for each slave address
        targets = [m for m in targets if blocks[0][2] >> m.slave & 1]
        blocks = blocks[1:]
    if not targets:
        return b""
    cmd, n, value = blocks[0] if blocks else (None, 0, 0)

    if read and std:
        if cmd == 0x01 and n == 0:
            reply = lambda m: block(0x01, 1, m.type << 4 | m.manu)
        elif cmd == 0x05 and n == 0:
            reply = lambda m: block(0x05, 2, m.pos)
        elif cmd == 0x1D and n == 0:
            reply = lambda m: block(0x1D, 4, m.id)
        elif cmd == 0x1F and n == 2 and 1 <= value >> 13 <= 3:
            size = (0, 1, 2, 4)[value >> 13]
            reply = lambda m: block(0x1F, size, m.param(value & 0x1FFF, size))
        else:
            return bytes([NACK])
        if len(targets) > 1:
            return garbled(2 + len(reply(targets[0])))
        return with_checksum(bytes([STX]) + reply(targets[0]))

    if read:
        ack = lambda ok: ACK if ok else NACK
        if cmd == 0x00 and n == 0:
            return bytes([ACK, ack(not any(m.on for m in targets)),
                          ack(all(m.on for m in targets)), NACK, ACK])
        if cmd == 0x1D and n == 4:
            found = [m for m in targets if m.slave == 0]
            if not found:
                return b""
            return bytes([ACK, ack(any(m.id >= value for m in found)), NACK,
                          ack(not any(m.id == value for m in found)), ACK])
        return bytes([NACK])

    # Write: check every block first, then the motors act.
    actions, i = [], 0
    while i < len(blocks):
        cmd, n, value = blocks[i]
        nxt = blocks[i + 1] if i + 1 < len(blocks) else None
        if cmd == 0x1D and n == 4 and nxt and nxt[:2] == (0x1C, 1) and nxt[2] <= 15:
            targets = [m for m in targets if m.id == value]  # only the motor with that ID
            actions.append(("addr", nxt[2]))
            i += 2
        elif cmd == 0x1E and n == 1 and nxt and nxt[0] == 0x1F and nxt[1] in (1, 2, 4):
            actions.append(("param", value, nxt[2]))
            i += 2
        elif (cmd, n) in ((0x00, 0), (0x01, 0), (0x01, 1), (0x02, 0), (0x02, 1), (0x03, 0),
                          (0x03, 2), (0x04, 0), (0x04, 2), (0x05, 2)) \
                or (cmd == 0x1C and n == 1 and value <= 15):
            actions.append((cmd, n, value))
            i += 1
        else:
            return bytes([NACK])
    if not targets:
        return b""
    for m in targets:
        for act in actions:
            if act[0] == "addr" or act[0] == 0x1C:
                m.slave = act[-1]
            elif act[0] == "param":
                m.params[act[1]] = act[2]
            else:
                cmd, n, value = act
                if cmd == 0x00:
                    m.on = False
                elif cmd in (0x01, 0x02) and n == 0:
                    m.on, m.pos = True, 0 if cmd == 0x01 else 65535
                elif cmd in (0x01, 0x02):
                    step = 2 * value * DEGREE * (-1 if cmd == 0x01 else 1)
                    m.pos = min(65535, max(0, m.pos + step))
                elif cmd in (0x03, 0x04) and n == 2:
                    setattr(m, "pos1" if cmd == 0x03 else "pos2", value)
                elif cmd in (0x03, 0x04):
                    m.on, m.pos = True, m.pos1 if cmd == 0x03 else m.pos2
                elif cmd == 0x05:
                    m.on, m.pos = True, value
    return bytes([ACK])


def write_all(fd, data):
    while data:
        data = data[os.write(fd, data):]


def serve(master, motors):
    buf = bytearray()
    while True:
        if not select.select([master], [], [], 0.5)[0]:
            buf.clear()  # a gap on the line ends any telegram cut short
            continue
        try:
            data = os.read(master, 4096)
        except OSError as e:
            if e.errno != errno.EIO:
                raise
            time.sleep(0.1)
            continue
        write_all(master, data)  # the bus reflects every byte
        buf += data
        while True:
            tel = parse(buf)
            if tel is None:
                break
            start, blocks, size = tel
            good = sum(buf[:size]) & 0xFF == 0
            del buf[:size]
            if good:
                write_all(master, answer(motors, start, blocks))


def main():
    if len(sys.argv) < 3:
        sys.exit(__doc__)
    link, motors = sys.argv[1], [Motor(a) for a in sys.argv[2:]]
    master, slave = os.openpty()  # slave stays open here too, so reads never hit EIO
    tty.setraw(slave)  # no echo, no translation of bytes on the slave side
    name = os.ttyname(slave)
    tmp = link + ".tmp%d" % os.getpid()
    os.symlink(name, tmp)
    os.replace(tmp, link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("ready", link, flush=True)
    try:
        serve(master, motors)
    except KeyboardInterrupt:
        pass
    finally:
        if os.path.islink(link) and os.readlink(link) == name:
            os.unlink(link)


if __name__ == "__main__":
    main()
