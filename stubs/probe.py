#!/usr/bin/env python3
"""probe.py - stand-in for the magnetometer probe: answers the probe's serial protocol on a
pseudo-terminal, so that USBMagV2 can run on a machine with no probe attached.

For each probe it opens a pseudo-terminal, keeps the slave side open (so the pty stays alive while
the program closes and reopens the port) and links the slave as /dev/ttyUSB<n>, a name that Mono's
SerialPort.GetPortNames() lists. The links are removed on exit (SIGTERM, SIGINT). Nothing is
written to disk besides the links. The program's parsers (USBMagV2/src/USBMagV2/Form1.SerialParse.cs
and others) decide the exact formats.

Start (as root, for /dev), then run the program with the modem-line shim (stubs/pty_modem.c):
    python3 stubs/probe.py &                                  # one 3-axis probe on /dev/ttyUSB0
    python3 stubs/probe.py --probes 2 --axes 3,1 &            # /dev/ttyUSB0 3-axis, ttyUSB1 1-axis
    python3 stubs/probe.py --probes 2 --field 10,-5,2.5 --field 0.4,0,0 &   # field per probe (Oe)
    LD_PRELOAD=$PWD/stubs/pty_modem.so mono USBMagV2.exe
Stop:  kill <pid>   (SIGTERM or SIGINT; the links are removed).
Turn the probes around (the field they measure changes sign), e.g. during a calibration run:
    kill -USR1 <pid>
Options: --probes N (1 or 2), --axes A[,A] (1 or 3 per probe), --links PATH[,PATH],
--field X[,Y,Z] (Oe, once or once per probe), --noise OE, -v (log commands and replies to stderr).

Commands end in CR and/or LF; one with no argument also ends after SILENCE seconds without input
(the program sends "PE" and "RE" with no terminator), while one with an argument waits for its
CR/LF. They are not case-sensitive; unknown ones get no reply.
Replies end in CRLF; only records (and RF replies, for "]") hold RD, RV, BH or "]".
    HI          -> Hello
    QQ          stop the stream (quiet)           PE / RE   pause / resume it
    RC          stream RD t,x[,y,z] (text) or BH4/BH2 frames (after AB 1)
    VC          stream RV t,v[,v,v] (raw volts)   RM        -> RD x[,y,z]  (one reading, no time;
                                                            it also ends the stream)
    PC          -> the configuration report: 24-star banners, Sensor ID, Software Version (the
                   3-axis marker only for 3 axes), mV/Vref/Oe, Voff, ADC samples, ADC Bits, ADC
                   Vref, A0..A5, EEPROM Cal/Lin, and the other settings, one per line
    RF n, rf n  -> RF[n]:  <text>   (two spaces)    WF n v, wf n v   store v (no reply)
    SS  id      set the 32-character sensor ID      GS        -> the sensor ID
    SM [X|Y|Z] v  -> Slope X mV/V/Oe:  v            OM [X|Y|Z] v  -> Voff:  a[,b,c]
    OV 0|1      -> Ortho Disabled / Ortho Enabled   NS n      -> ADC Samples: n
    SR          -> mV/V/Oe:  s (EEPROM 2)           OR        -> Offset EEPROM: v (EEPROM 1)
    DB n, LP n, PG n, PGA n, CA n, AC n, TD n, AB n, RS, RO: set the state below, no reply
Output is dropped while no program has the port open (as a USB serial adapter does), and stream
records are dropped rather than queued when the program does not read them.

The model (every reply and record is computed from this state, nothing is canned). The probe
samples all the time at its reading rate; it only sends records while streaming.
  * The sensor: axis a puts out  V = voff_true[a] + B[a] * sens_true[a] / 1000  volts, where B is
    the field (Oe) from --field, sens_true = 12.5 mV/V/Oe and voff_true = 0.001 V (1 V bridge
    supply). It matches the calibration stored in the EEPROM defaults (address 2 = 1000/12.5 = 80,
    address 1 = 0.001), so the probe reports the --field value until the calibration is changed.
  * The ADC: full scale +-ADC_VREF/gain (gain from PG/PGA; 1 = dynamic range, 8 = low noise),
    DB bits. One reading averages NS samples: the noise (sensor noise --noise in Oe, amplifier
    noise ADC_NOISE_V/gain, quantisation lsb^2/12) shrinks by sqrt(NS), the value is rounded to
    lsb/NS and clipped to the full scale. LP 1 adds a first-order low-pass (LP_ALPHA per reading).
  * RV records are these raw volts, per axis. The program's calibration (offset = (max+min)/2,
    slope = (max-min)/field*500) turns readings taken at +B and -B into voff_true and sens_true.
  * RD / BH records and RM readings are the field:  F = (V - voff[a]) * 1000 / sens[a], with the
    live sensitivity sens (SM, mV/V/Oe) and offset voff (OM, V) that PC reports as mV/Vref/Oe and
    Voff. Then, in order: the orthogonality matrix (EEPROM 51..59, when OV 1 on a 3-axis probe),
    AC coupling (CA 1: a high-pass removing a slow running mean), AC measurement (AC 1: the rms
    of the AC part over the last second) and the relative offset (RS stores the present reading so
    that it reads zero, RO clears it). The linearisation terms A0..A5 are stored, not applied.
  * Binary frames are little-endian float32; a value whose bytes would hold RD, BH4, BH2 or CRLF
    is moved to the next clean float (see binary_frame).
  * Rate: one reading every max(min period, NS * conversion time) + TD ms; min period 20 ms
    (10 ms at 12 bits or fewer), conversion time 2 ms at 16 bits (halving per bit less).
    Time stamps are seconds since the stand-in started.
  * The EEPROM (addresses 0..59) holds text, written by WF/wf and read by RF/rf (a cell that was
    never written reads nan). The live sensitivity and offset start from it (addresses 2/32/42 and
    1/31/41) when the stand-in starts; WF does not change them. Nothing is saved.
"""

import argparse
import collections
import ctypes
import errno
import math
import os
import random
import re
import select
import signal
import struct
import sys
import termios
import time
import tty

ADC_VREF = 2.5          # V, ADC reference; full scale is +-ADC_VREF/gain
ADC_NOISE_V = 20e-6     # V rms amplifier/ADC noise per sample, input-referred at gain 1
SENS_TRUE = 12.5        # mV/V/Oe of the simulated sensor, every axis
VOFF_TRUE = 0.001       # V offset of the simulated sensor, every axis
LP_ALPHA = 0.25         # low-pass filter coefficient per reading (LP 1)
CA_TAU = 2.0            # s, time constant of the AC-coupling high-pass (CA 1)
AC_WINDOW = 1.0         # s, window of the AC rms measurement (AC 1)
SILENCE = 0.04          # s of silence that ends a command with no argument sent without CR/LF ("PE")
MAX_STREAM_BACKLOG = 2048  # bytes queued before stream records are dropped (nobody reading)
SOFTWARE_3D = "MDTUSBMAG3D V3.0"   # the program tests for this marker (3-axis probes only)
SOFTWARE_1D = "USBMAG1 V3.0"
BANNER = "*" * 24
EEPROM_SIZE = 60
AXES = "XYZ"

RESERVED = ("RD", "RV", "BH", "]")  # only records (and RF replies for "]") may contain these

_flip = 1.0      # SIGUSR1 turns the probes around
START = time.monotonic()   # time stamps count from here, the same for both probes
_stop = False


def fmt(x):
    """Number text for replies: '.' decimal point, no thousands separator, at most 7 digits."""
    if x == 0:
        return "0"
    return "%.7g" % x


_NUM_RE = re.compile(r"\s*([+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?|[+-]?(?:nan|inf))", re.I)


def eeprom_text(value):
    """What a float EEPROM cell keeps of the text written to it: a number text is kept as written
    (so reads echo it), anything else keeps its leading number, or 0 (like atof)."""
    value = value.strip()
    try:
        float(value.replace("_", "x"))
        return value
    except ValueError:
        m = _NUM_RE.match(value)
        return m.group(1) if m else "0"


def to_float(text):
    try:
        v = float(text.strip().replace(",", ".").replace("_", "x"))
    except (ValueError, AttributeError):
        return None
    return v if math.isfinite(v) else None


def to_int(text):
    v = to_float(text)
    return int(v) if v is not None else None


def default_eeprom():
    e = ["nan"] * EEPROM_SIZE
    for base in (0, 30, 40):
        e[base + 0] = "1"                       # cal valid
        e[base + 1] = fmt(VOFF_TRUE)            # offset V
        e[base + 2] = fmt(1000.0 / SENS_TRUE)   # 1000 / sensitivity
        e[base + 3] = "1"                       # lin valid
        for i, a in enumerate((0, 1, 0, -5, 0, 78.5)):
            e[base + 4 + i] = fmt(a)            # A0..A5
    e[20], e[21], e[22] = "50", "0", "0"        # meter range (Oe), language, dynamic range
    e[26], e[27] = "20240115", "120000"         # calibration date, time
    e[50] = "1"                                 # ortho valid
    for i, v in enumerate((1, 0, 0, 0, 1, 0, 0, 0, 1)):
        e[51 + i] = fmt(v)                      # ortho matrix, identity
    return e


class Inotify:
    """Counts opens and closes of the pty slaves by other processes (ours was opened before the
    watch), so that output is discarded while no program has the port open, as a USB serial
    adapter does. If inotify is not available every port counts as open."""
    IN_CLOSE_WRITE, IN_CLOSE_NOWRITE, IN_OPEN = 0x8, 0x10, 0x20

    def __init__(self):
        self.watch = {}
        try:
            self.libc = ctypes.CDLL(None, use_errno=True)
            self.fd = self.libc.inotify_init1(os.O_NONBLOCK | os.O_CLOEXEC)
        except (OSError, AttributeError):
            self.fd = -1

    def add(self, path, probe):
        if self.fd < 0:
            probe.opens = 1
            return
        mask = self.IN_OPEN | self.IN_CLOSE_WRITE | self.IN_CLOSE_NOWRITE
        wd = self.libc.inotify_add_watch(self.fd, path.encode(), mask)
        if wd < 0:
            probe.opens = 1
        else:
            self.watch[wd] = probe

    def read(self):
        try:
            data = os.read(self.fd, 4096)
        except OSError:
            return
        i = 0
        while i + 16 <= len(data):
            wd, mask, _cookie, ln = struct.unpack_from("iIII", data, i)
            i += 16 + ln
            p = self.watch.get(wd)
            if p is None:
                continue
            if mask & self.IN_OPEN:
                p.port_opened()
            if mask & (self.IN_CLOSE_WRITE | self.IN_CLOSE_NOWRITE):
                p.port_closed()


class Probe:
    def __init__(self, index, naxes, link, field, noise, verbose):
        self.index = index
        self.naxes = naxes
        self.link = link
        self.field = (list(field) + [0.0, 0.0, 0.0])[:3]
        self.noise = noise
        self.verbose = verbose
        self.eeprom = default_eeprom()
        self.sensor_id = ("PROBE-%04d" % (index + 1)).ljust(32)
        self.sens_true = [SENS_TRUE] * 3
        self.voff_true = [VOFF_TRUE] * 3
        # live calibration, loaded from the EEPROM at power-up
        self.sens = [self._eeprom_float(b + 2, 1000.0 / SENS_TRUE) for b in (0, 30, 40)]
        self.sens = [1000.0 / s if s else SENS_TRUE for s in self.sens]
        self.voff = [self._eeprom_float(b + 1, VOFF_TRUE) for b in (0, 30, 40)]
        self.mode = "quiet"      # quiet | rd | rv | manual
        self.paused = False
        self.binary = False
        self.ns = 1
        self.bits = 16
        self.lp = False
        self.gain = 1
        self.ca = False
        self.ac = False
        self.td = 0
        self.ortho = self._eeprom_float(50, 0) == 1
        self.rel = [0.0, 0.0, 0.0]
        self.lp_state = None
        self.dc_state = None
        self.ac_win = collections.deque()
        self.next_due = time.monotonic()
        # the serial line
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        os.set_blocking(self.master, False)
        self.pts = os.ttyname(self.slave)
        os.chmod(self.pts, 0o666)
        self.inbuf = bytearray()
        self.last_rx = 0.0
        self.out = bytearray()
        self.opens = 0

    # ----- port ---------------------------------------------------------------------------
    def make_link(self):
        if os.path.islink(self.link) and not os.path.exists(self.link):
            os.unlink(self.link)          # a stale link from an earlier run that was killed
        elif os.path.lexists(self.link):
            raise SystemExit("%s exists (another stand-in running?); stop it, remove the link or "
                             "choose another path with --links" % self.link)
        os.symlink(self.pts, self.link)

    def remove_link(self):
        try:
            if os.path.islink(self.link) and os.readlink(self.link) == self.pts:
                os.unlink(self.link)
        except OSError:
            pass

    def port_opened(self):
        self.opens += 1

    def port_closed(self):
        self.opens = max(0, self.opens - 1)
        if self.opens == 0:
            self.discard_output()

    def discard_output(self):
        self.out.clear()
        try:
            termios.tcflush(self.slave, termios.TCIFLUSH)   # what the program has not read
        except termios.error:
            pass

    def log(self, what, data):
        if self.verbose:
            sys.stderr.write("probe%d %s %r\n" % (self.index + 1, what, data))
            sys.stderr.flush()

    def send(self, data, stream=False):
        if self.opens == 0:
            return                        # no program has the port open: the adapter drops it
        if stream and len(self.out) > MAX_STREAM_BACKLOG:
            return
        self.out += data
        self.flush()

    def reply(self, text):
        for word in RESERVED:
            if word in text and not (word == "]" and text.startswith("RF[")):
                sys.stderr.write("probe%d: warning: reply %r holds %r, which the program's "
                                 "parsers take for a record\n" % (self.index + 1, text, word))
        self.log("<-", text)
        self.send((text + "\r\n").encode("latin-1", "replace"))

    def flush(self):
        while self.out:
            try:
                n = os.write(self.master, self.out)
            except BlockingIOError:
                return
            except OSError as e:
                if e.errno in (errno.EAGAIN, errno.EIO):
                    return
                raise
            del self.out[:n]

    def feed(self, data, now):
        self.inbuf += data
        self.last_rx = now
        while True:
            cut = [i for i in (self.inbuf.find(b"\r"), self.inbuf.find(b"\n")) if i >= 0]
            if not cut:
                break
            i = min(cut)
            line, self.inbuf = bytes(self.inbuf[:i]), self.inbuf[i + 1:]
            self.command(line.decode("latin-1"))

    def ends_on_silence(self):
        """Input without CR/LF that is a command with no argument, which SILENCE seconds of quiet end."""
        return bool(self.inbuf) and b" " not in self.inbuf.strip()

    def check_silence(self, now):
        if self.ends_on_silence() and now - self.last_rx >= SILENCE:
            line, self.inbuf = bytes(self.inbuf), bytearray()
            self.command(line.decode("latin-1"))

    # ----- measurement --------------------------------------------------------------------
    def period(self):
        conv = 0.002 * 2.0 ** (self.bits - 16)
        base = 0.01 if self.bits <= 12 else 0.02
        return max(base, self.ns * conv) + self.td / 1000.0

    def _eeprom_float(self, addr, default):
        v = to_float(self.eeprom[addr])
        return default if v is None else v

    def acquire_volts(self):
        """One reading of the raw sensor voltages (V), NS samples averaged, through the ADC."""
        fs = ADC_VREF / self.gain
        lsb = 2.0 * fs / 2.0 ** self.bits
        ns = max(1, self.ns)
        volts = []
        for a in range(self.naxes):
            b = self.field[a] * _flip
            v_true = self.voff_true[a] + b * self.sens_true[a] / 1000.0
            s_sensor = self.noise * abs(self.sens_true[a]) / 1000.0
            s_adc = ADC_NOISE_V / self.gain
            sigma = math.sqrt(s_sensor ** 2 + s_adc ** 2 + lsb ** 2 / 12.0) / math.sqrt(ns)
            v = v_true + random.gauss(0.0, sigma)
            step = lsb / ns
            v = round(v / step) * step
            v = min(max(v, -fs), fs - lsb)
            volts.append(v)
        if self.lp:
            if self.lp_state is None:
                self.lp_state = list(volts)
            self.lp_state = [s + LP_ALPHA * (v - s) for s, v in zip(self.lp_state, volts)]
            volts = list(self.lp_state)
        return volts

    def to_field(self, volts):
        """Field (Oe) from volts with the live calibration and the probe's processing, before the
        relative offset."""
        f = [(v - self.voff[a]) * 1000.0 / self.sens[a] if self.sens[a] else 0.0
             for a, v in enumerate(volts)]
        if self.ortho and self.naxes == 3:
            m = [self._eeprom_float(51 + i, 1.0 if i in (0, 4, 8) else 0.0) for i in range(9)]
            f = [sum(m[3 * r + c] * f[c] for c in range(3)) for r in range(3)]
        if self.ca:
            if self.dc_state is None:
                self.dc_state = list(f)
            k = min(1.0, self.period() / CA_TAU)
            self.dc_state = [d + k * (x - d) for d, x in zip(self.dc_state, f)]
            f = [x - d for x, d in zip(f, self.dc_state)]
        if self.ac:
            n = max(2, min(500, int(round(AC_WINDOW / self.period()))))
            self.ac_win.append(list(f))
            while len(self.ac_win) > n:
                self.ac_win.popleft()
            rms = []
            for a in range(self.naxes):
                xs = [w[a] for w in self.ac_win]
                mean = sum(xs) / len(xs)
                rms.append(math.sqrt(sum((x - mean) ** 2 for x in xs) / len(xs)))
            f = rms
        return f

    def reading(self):
        f = self.to_field(self.acquire_volts())
        return [x - r for x, r in zip(f, self.rel)]

    def now(self):
        return time.monotonic() - START

    def tick(self, now):
        """Called once per reading period. The probe samples all the time (so its filters stay
        current); it sends a record only while streaming."""
        volts = self.acquire_volts()
        f = self.to_field(volts)
        if self.mode in ("rd", "rv") and not self.paused:
            t = self.now()
            if self.mode == "rv":
                self.send(("RV %.3f,%s\r\n" % (t, ",".join("%.7f" % v for v in volts))).encode("ascii"), stream=True)
            else:
                f = [x - r for x, r in zip(f, self.rel)]
                if self.binary:
                    self.send(binary_frame(t, f), stream=True)
                else:
                    self.send(("RD %.3f,%s\r\n" % (t, ",".join("%.5f" % x for x in f))).encode("ascii"), stream=True)
        p = self.period()
        self.next_due += p
        if self.next_due < now - p:
            self.next_due = now + p

    # ----- commands -----------------------------------------------------------------------
    def command(self, line):
        text = line.strip()
        if not text:
            return
        self.log("->", text)
        words = text.split()
        cmd = words[0].upper()
        args = words[1:]
        handler = getattr(self, "cmd_" + cmd, None)
        if handler is None:
            self.log("ignored", text)
            return
        handler(args, line)

    def axis_and_value(self, args):
        """'[X|Y|Z] v' -> (axis, value); no letter means X; a 1-axis probe has X only."""
        axis = 0
        if args and args[0].upper() in AXES:
            axis = AXES.index(args[0].upper())
            args = args[1:]
        if axis >= self.naxes:
            axis = 0
        value = to_float(args[0]) if args else None
        return axis, value

    def csv(self, values):
        return ",".join(fmt(v) for v in values[:self.naxes])

    def cmd_HI(self, args, line):
        self.reply("Hello")

    def cmd_QQ(self, args, line):
        self.mode, self.paused = "quiet", False

    def cmd_PE(self, args, line):
        self.paused = True

    def cmd_RE(self, args, line):
        self.paused = False

    def cmd_RC(self, args, line):
        self.mode, self.paused = "rd", False

    def cmd_VC(self, args, line):
        self.mode, self.paused = "rv", False

    def cmd_RM(self, args, line):
        self.mode = "manual"
        f = self.reading()
        rec = "RD " + ",".join("%.5f" % x for x in f)
        self.log("<-", rec)
        self.send((rec + "\r\n").encode("ascii"))

    def cmd_PC(self, args, line):
        def per_axis(base_offsets):
            return ",".join(self.eeprom[b] for b in base_offsets[:self.naxes])

        def valid(addr_list):
            return ",".join("Valid" if self._eeprom_float(a, 0) == 1 else "Not Valid"
                            for a in addr_list[:self.naxes])

        lines = [
            BANNER,
            "Probe configuration",
            "Sensor ID:  " + self.sensor_id,
            "Software Version:  " + (SOFTWARE_3D if self.naxes == 3 else SOFTWARE_1D),
            "mV/Vref/Oe:  " + self.csv(self.sens),
            "Voff:  " + self.csv(self.voff),
            "ADC samples:  %d" % self.ns,
            "ADC Bits:  %d" % self.bits,
            "ADC Vref:  %.3f" % ADC_VREF,
        ]
        for i in range(6):
            lines.append("A%d:  %s" % (i, per_axis((4 + i, 34 + i, 44 + i))))
        lines += [
            "EEPROM Cal:  " + valid((0, 30, 40)),
            "EEPROM Lin:  " + valid((3, 33, 43)),
            "Gain:  %d" % self.gain,
            "Low-pass:  %d" % int(self.lp),
            "Coupling:  %s" % ("AC" if self.ca else "DC"),
            "Measurement:  %s" % ("AC" if self.ac else "DC"),
            "Read delay ms:  %d" % self.td,
            "Orthogonality:  %s" % ("on" if self.ortho else "off"),
            "Relative offset:  " + self.csv(self.rel),
            BANNER,
        ]
        self.reply("\r\n".join(lines))

    def _addr(self, args):
        a = to_int(args[0]) if args else None
        return a if a is not None and 0 <= a < EEPROM_SIZE else None

    def cmd_RF(self, args, line):
        a = self._addr(args)
        if a is not None:
            self.reply("RF[%d]:  %s" % (a, self.eeprom[a]))

    def cmd_WF(self, args, line):
        a = self._addr(args)
        if a is not None and len(args) > 1:
            self.eeprom[a] = eeprom_text(args[1])

    def cmd_SS(self, args, line):
        rest = line.lstrip()[2:]
        if rest.startswith("  "):
            rest = rest[2:]
        elif rest.startswith(" "):
            rest = rest[1:]
        rest = rest.rstrip("\r\n")
        if rest.strip():
            self.sensor_id = rest[:32].ljust(32)

    def cmd_GS(self, args, line):
        self.reply(self.sensor_id)

    def cmd_SM(self, args, line):
        axis, v = self.axis_and_value(args)
        if v is None or v == 0:
            return
        self.sens[axis] = v
        self.reply("Slope %s mV/V/Oe:  %s" % (AXES[axis], fmt(v)))

    def cmd_OM(self, args, line):
        axis, v = self.axis_and_value(args)
        if v is None:
            return
        self.voff[axis] = v
        self.reply("Voff:  " + self.csv(self.voff))

    def cmd_SR(self, args, line):
        s = self._eeprom_float(2, 0)
        self.reply("mV/V/Oe:  " + (fmt(1000.0 / s) if s else "0"))

    def cmd_OR(self, args, line):
        self.reply("Offset EEPROM: " + fmt(self._eeprom_float(1, 0)))

    def cmd_RS(self, args, line):
        self.rel = [0.0, 0.0, 0.0]
        f = self.reading()
        self.rel = (f + [0.0, 0.0, 0.0])[:3]

    def cmd_RO(self, args, line):
        self.rel = [0.0, 0.0, 0.0]

    def cmd_OV(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None:
            self.ortho = v != 0
        self.reply("Ortho Enabled" if self.ortho else "Ortho Disabled")

    def cmd_NS(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None and 1 <= v <= 65535:
            self.ns = v
            self.reply("ADC Samples: %d" % self.ns)

    def cmd_DB(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None and 8 <= v <= 24:
            self.bits = v

    def cmd_LP(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None:
            self.lp = v != 0
            self.lp_state = None

    def cmd_PG(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None and 1 <= v <= 128:
            self.gain = v

    cmd_PGA = cmd_PG

    def cmd_CA(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None:
            self.ca = v != 0
            self.dc_state = None

    def cmd_AC(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None:
            self.ac = v != 0
            self.ac_win.clear()

    def cmd_TD(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None and 0 <= v <= 60000:
            self.td = v

    def cmd_AB(self, args, line):
        v = to_int(args[0]) if args else None
        if v is not None:
            self.binary = v != 0


FORBIDDEN = (b"RD", b"BH4", b"BH2", b"\r\n")


def _first_bad(body):
    """(position, length) of the first forbidden byte sequence in the frame body, or None."""
    hits = [(body.find(p), len(p)) for p in FORBIDDEN if body.find(p) >= 0]
    return min(hits) if hits else None


def binary_frame(t, values):
    """'BH4' + t,x,y,z (3-axis) or 'BH2' + t,x (1-axis) as little-endian float32, then CRLF.

    The program takes any 'RD' in its buffer for a text record and any 'BH4'/'BH2' for a header,
    so no value may hold these bytes (nor a CRLF, to keep each frame's only CRLF at its end). A
    value that does is moved away from zero to the next float whose byte in the pattern differs:
    1 ulp when the pattern starts in the lowest byte, up to 2^16 ulps (0.8%) when it sits in the
    two highest bytes, which only 'RD' can (values 840.0 to 843.99, e.g. a time, become 844.0)."""
    header = b"BH4" if len(values) >= 3 else b"BH2"
    nums = [t] + list(values[:3] if len(values) >= 3 else values[:1])
    bits = [struct.unpack("<I", struct.pack("<f", v))[0] for v in nums]
    for _ in range(64):
        body = header[2:] + b"".join(struct.pack("<I", b) for b in bits)
        bad = _first_bad(body)
        if bad is None:
            break
        # body[0] is the header's digit, so float k byte j sits at 1 + 4k + j. Change the byte
        # of the pattern that is lowest within its float (the least significant one).
        pos, ln = bad
        cands = [(((i - 1) % 4), (i - 1) // 4) for i in range(pos, pos + ln) if i >= 1]
        j, k = min(cands)
        step = 1 << (8 * j)
        bits[k] = ((bits[k] // step) + 1) * step & 0xFFFFFFFF
    return header + b"".join(struct.pack("<I", b) for b in bits) + b"\r\n"


def main():
    global _flip, _stop
    ap = argparse.ArgumentParser(description="Stand-in for the magnetometer probe on a pty.")
    ap.add_argument("--probes", type=int, default=1, choices=(1, 2), help="number of probes")
    ap.add_argument("--axes", default="3", help="1 or 3 axes, per probe: e.g. 3 or 3,1")
    ap.add_argument("--links", default=None,
                    help="link paths, e.g. /dev/ttyUSB0,/dev/ttyUSB1 (default /dev/ttyUSB0..)")
    ap.add_argument("--field", action="append", default=None,
                    help="field the probe measures, X[,Y,Z] in Oe; once, or once per probe")
    ap.add_argument("--noise", type=float, default=0.002, help="sensor noise, Oe rms per sample")
    ap.add_argument("-v", "--verbose", action="store_true", help="log traffic to stderr")
    opt = ap.parse_args()

    axes = [int(a) for a in opt.axes.split(",")]
    if any(a not in (1, 3) for a in axes):
        ap.error("--axes takes 1 or 3 per probe")
    links = opt.links.split(",") if opt.links else ["/dev/ttyUSB%d" % i for i in range(opt.probes)]
    if len(links) < opt.probes:
        ap.error("--links needs one path per probe")
    fields = opt.field or ["0.2,0.05,-0.42"]
    parsed = []
    for f in fields:
        try:
            parsed.append([float(x) for x in f.split(",")])
        except ValueError:
            ap.error("--field takes numbers: X[,Y,Z]")

    probes = []
    for i in range(opt.probes):
        probes.append(Probe(i, axes[min(i, len(axes) - 1)], links[i],
                            parsed[min(i, len(parsed) - 1)], opt.noise, opt.verbose))

    def on_term(signum, frame):
        global _stop
        _stop = True

    def on_flip(signum, frame):
        global _flip
        _flip = -_flip

    signal.signal(signal.SIGTERM, on_term)
    signal.signal(signal.SIGINT, on_term)
    signal.signal(signal.SIGHUP, on_term)
    signal.signal(signal.SIGUSR1, on_flip)

    ino = Inotify()
    try:
        for p in probes:
            p.make_link()
            ino.add(p.pts, p)
            print("probe %d: %s -> %s, %d-axis, field %s Oe" % (
                p.index + 1, p.link, p.pts, p.naxes,
                ",".join(fmt(x) for x in p.field[:p.naxes])), flush=True)
        print("ready (pid %d)" % os.getpid(), flush=True)

        by_fd = {p.master: p for p in probes}
        while not _stop:
            now = time.monotonic()
            timeout = 0.05
            for p in probes:
                timeout = min(timeout, max(0.0, p.next_due - now))
                if p.ends_on_silence():
                    timeout = min(timeout, max(0.0, p.last_rx + SILENCE - now))
            rl = list(by_fd) + ([ino.fd] if ino.fd >= 0 else [])
            wl = [p.master for p in probes if p.out]
            try:
                r, w, _ = select.select(rl, wl, [], timeout)
            except InterruptedError:
                continue
            now = time.monotonic()
            if ino.fd in r:
                ino.read()
            for fd in r:
                p = by_fd.get(fd)
                if p is None:
                    continue
                try:
                    data = os.read(fd, 4096)
                except (BlockingIOError, InterruptedError):
                    continue
                except OSError as e:
                    if e.errno == errno.EIO:
                        continue
                    raise
                if data:
                    p.feed(data, now)
            for fd in w:
                by_fd[fd].flush()
            for p in probes:
                p.check_silence(now)
                if now >= p.next_due:
                    p.tick(now)
    finally:
        for p in probes:
            p.remove_link()


if __name__ == "__main__":
    main()
