#!/usr/bin/env python3
"""Stand-in for the serial Raman spectrometers driven by WelnoRio.Spectrometers (Sierra, SierraV2, IM52,
ReporteR, Misa, FirstGenMisa, Savannah): one simulated device on a pseudo-terminal.

It speaks the text command set (ID, SHUTTER, LASERPWR, POWER SELECT, INT_TIME, START, READ, PARAMS,
LDTEMP, ... each reply ending in the '>' prompt, frames as big-endian words) or the Misa set (RESET,
SERIALNUM, acquire, lastspectrum, status/configuration as JSON followed by its SHA-1 hex, frames as
little-endian words), as --model chooses. Spectra are computed from the input spectrum (CSV
wavenumber,intensity), the integration time and the laser power; dark frames carry an offset, a dark
current and noise. Pixel p sits at wavenumber a + b*p + c*p*p: the model's polynomial puts the
polystyrene lines 620.9, 1001.4, 1450.5 and 1602.3 cm-1 at the pixel spacings the driver's
CalibrationStorage expects. At start it prints the pty path, then the Calibration points (the
Calibration value of spectrometers.xml: the pixels of the PolystyreneFourPoint peaks 620.9, 1001.4,
1450.5, 1602.3 cm-1, or of --standard) that make the driver's own axis equal the device's. Runs
until killed.

  python3 spectrometer_sim.py --model sierra --spectrum sample.csv --link /tmp/ttyWelnoRio0
"""
import argparse
import bisect
import hashlib
import json
import math
import os
import random
import signal
import struct
import sys
import time
import tty

# model: command set, hardware pixels, ID reply, serial, firmware, READ honours "READ start length"
# (the IM52 driver reads the whole frame whatever it asks for), pixel->wavenumber polynomial (a, b, c)
MODELS = {
    "sierra": ("text", 2048, "SRI_CB Serial# {s} {f}", "S10001", "V2.1", True, (-412.006, 2.33172, -4.45082e-4)),
    "sierrav2": ("text", 2048, "Sierra Serial# {s} {f}", "S20001", "V3.2", True, (-412.006, 2.33172, -4.45082e-4)),
    "im52": ("text", 2048, "SRI_CB Serial# {s} {f}", "I52001", "2.3", False, (-1645.94, 5.46662, -1.75025e-3)),
    "reporter": ("text", 2048, "DeltaNu ReporteR Serial# {s} Version: {f}", "R00001", "3.1", True,
                 (-1745.8, 5.65436, -1.79461e-3)),
    "misa": ("misa", 1044, "Model: Misa Serial: {s} Version: {f}", "M00001", "3.08", False,
             (-213.65, 4.59928, -1.83693e-3)),
    "firstgenmisa": ("misa", 1044, "Model: Misa Serial: {s} Version: {f}", "M10001", "2.01", False,
                     (-213.65, 4.59928, -1.83693e-3)),
    "savannah": ("misa", 1044, "Model: Savannah Serial: {s} Version: {f}", "V00001", "3.08", False,
                 (17.366, 3.64437, -1.2183e-3)),
}
STANDARD = (620.9, 1001.4, 1450.5, 1602.3)  # the four-point polystyrene standard (PolystyreneFourPoint)
# Used when no --spectrum is given: polystyrene lines (cm-1, relative height) as Lorentzians.
POLYSTYRENE = ((620.9, 25), (795.8, 10), (1001.4, 100), (1031.8, 30), (1155.3, 20), (1450.5, 15),
               (1583.1, 15), (1602.3, 40))
READ_NOISE = 8.0
DARK_RATE = 200.0  # counts per second


def load_spectrum(path):
    """Returns sorted (wavenumbers, intensities) from a two-column CSV; other lines are skipped."""
    points = []
    if path:
        with open(path) as f:
            for line in f:
                cells = line.replace(";", ",").replace("\t", ",").split(",")
                try:
                    points.append((float(cells[0]), float(cells[1])))
                except (ValueError, IndexError):
                    continue
    else:
        for wn in range(100, 3201):
            points.append((wn, sum(h * 36.0 / ((wn - c) ** 2 + 36.0) for c, h in POLYSTYRENE)))
    points.sort()
    return [p[0] for p in points], [p[1] for p in points]


def interpolate(xs, ys, x):
    i = bisect.bisect_left(xs, x)
    if i == 0 or i == len(xs):
        return ys[0] if xs and x == xs[0] else 0.0
    x0, x1, y0, y1 = xs[i - 1], xs[i], ys[i - 1], ys[i]
    return y0 + (y1 - y0) * (x - x0) / (x1 - x0)


class Device:
    def __init__(self, args):
        (self.cmdset, self.pixels, self.id_format, serial, firmware, self.read_window,
         self.cal) = MODELS[args.model]
        self.model = args.model
        self.serial = args.serial or serial
        self.firmware = args.firmware or firmware
        self.dark = args.dark
        self.noise = args.noise
        _, b, c = self.cal
        vertex = -b / (2 * c) if c else float("inf")
        xs, ys = load_spectrum(args.spectrum)
        peak = max(ys) if ys and max(ys) > 0 else 1.0
        # counts per second at full power; pixels past the polynomial's turning point get no light
        self.rate = [args.counts * interpolate(xs, ys, self.wavenumber(p)) / peak if p < vertex else 0.0
                     for p in range(self.pixels)]
        self.laser_seconds = 0.0
        self.reset()

    def reset(self):
        self.int_ms = 1000
        self.power = 5
        self.level = None  # SHUTTER <n> level (SierraV2), overrides the power level while open
        self.laser = self.cmdset == "misa"
        self.shutter = False
        self.illuminator = False
        self.temp_set = 25.0
        self.modes = {}
        self.params = list(self.cal)
        self.frames = [None, None]  # last sample, last dark

    def wavenumber(self, p):
        a, b, c = self.cal
        return a + b * p + c * p * p

    def pixel(self, wn):
        a, b, c = self.cal
        return (-b + math.sqrt(b * b - 4 * c * (a - wn))) / (2 * c) if c else (wn - a) / b

    def frame(self, fraction, ms, averages=1):
        t = ms / 1000.0
        out = []
        for rate in self.rate:
            signal_ = fraction * rate * t
            mean = self.dark + DARK_RATE * t + signal_
            sigma = math.sqrt(READ_NOISE ** 2 + signal_) * self.noise / math.sqrt(averages)
            out.append(min(65535, max(0, int(round(random.gauss(mean, sigma))))))
        if fraction > 0:
            self.laser_seconds += t * averages
        return out

    def light_fraction(self):
        if not self.laser:
            return 0.0
        # Firmware 3.0 of the ReporteR has no shutter: the laser alone decides.
        if not self.shutter and not (self.model == "reporter" and self.firmware == "3.0"):
            return 0.0
        return self.level / 15.0 if self.level is not None else self.power / 5.0

    def laser_temperature(self):
        return self.temp_set + (random.gauss(0, 0.05) if self.laser else -3.0)

    def id_line(self):
        return self.id_format.format(s=self.serial, f=self.firmware)

    def status_text(self):
        return ("LASER %s\r\nSHUTTER %s\r\nPOWER %d\r\nINT_TIME %.2f\r\nLDTEMP %.1f\r\nILLUMINATOR %s\r\n" %
                ("ON" if self.laser else "OFF", "OPEN" if self.shutter else "CLOSED", self.power,
                 self.int_ms / 1000.0, self.laser_temperature(), "ON" if self.illuminator else "OFF"))

    def pack(self, words):
        return struct.pack(("<%dH" if self.cmdset == "misa" else ">%dH") % len(words), *words)

    def handle(self, line):
        """Returns the bytes answering one command line."""
        words = line.split()
        if not words:
            return b">"
        if self.cmdset == "misa":
            return self.handle_misa(line, words)
        return self.handle_text([w.upper() for w in words])

    def handle_text(self, w):
        text = "OK\r\n"
        if w[0] == "ID":
            text = self.id_line() + "\r\n"
        elif w[0] == "SERIAL#":
            text = self.serial + "\r\n"
        elif w[0] == "STATUS":
            text = self.status_text()
        elif w[0] == "SHUTTER" and len(w) > 1:
            if self.model == "reporter" and self.firmware == "3.0":
                text = "ERROR no shutter\r\n"
            elif w[1] in ("OPEN", "CLOSE"):
                self.shutter, self.level = w[1] == "OPEN", None
            elif w[1].isdigit():
                self.level = min(15, int(w[1]))
                self.shutter = self.level > 0
            else:
                text = "ERROR\r\n"
        elif w[0] == "LASERPWR" and len(w) > 1:
            self.laser = w[1] == "ON"
        elif w[:2] == ["POWER", "SELECT"] and len(w) > 2 and w[2].isdigit():
            self.power = min(5, int(w[2]))
        elif w[0] == "INT_TIME":
            if len(w) == 1:
                text = "%.2f\r\n" % (self.int_ms / 1000.0)
            elif w[1] == "AUTO":
                self.modes["INT_TIME AUTO"] = w[-1]
            else:
                self.int_ms = max(1, int(round(float(w[1]) * 1000)))
        elif w[0] == "START":
            time.sleep(self.int_ms / 1000.0)
            self.frames[0] = self.frame(self.light_fraction(), self.int_ms)
        elif w[0] == "READ":
            data = self.frames[0] or self.frame(0.0, self.int_ms)
            if self.read_window and len(w) == 3 and w[1].isdigit() and w[2].isdigit():
                data = data[int(w[1]):int(w[1]) + int(w[2])]
            return self.pack(data) + b"\r\n>"
        elif w[0] == "PARAMS":
            if len(w) == 5 and w[1] == "SET":
                self.params = [float(v) for v in w[2:5]]
            else:
                text = "%.8g %.8g %.8g\r\n" % tuple(self.params)
        elif w[0] == "LDTEMP":
            if len(w) > 1:
                self.temp_set = float(w[1])
            else:
                text = "SET = %.1f\r\nACTUAL = %.1f\r\n" % (self.temp_set, self.laser_temperature())
        elif w[0] == "ILLUMINATOR" and len(w) > 1:
            self.illuminator = w[1] == "ON"
        elif w[0] in ("VERBOSE", "CAL", "BASELINING", "REFERENCING") and len(w) > 1:
            self.modes[w[0]] = w[1]
        elif w[:2] == ["LIBRARY", "MATCHING"] and len(w) > 2:
            self.modes["LIBRARY MATCHING"] = w[2]
        else:
            text = "ERROR unknown command\r\n"
        return (text + ">").encode()

    def hashed(self, obj):
        data = json.dumps(obj, separators=(",", ":"))
        return (data + hashlib.sha1(data.encode()).hexdigest() + "\r\n>").encode()

    def frame_reply(self, words, metadata, averages=1):
        data = self.pack(words)
        if not metadata:
            return data + (hashlib.sha1(data).hexdigest() + "\r\n>").encode()
        meta = json.dumps({"JsonSchemaVersion": 1, "LaserTempActual": "%.1f" % self.laser_temperature(),
                           "LaserPower": self.power, "PixelCount": self.pixels, "IntegrationTime": self.int_ms,
                           "Division": 1, "Averages": averages, "hashNext": hashlib.sha1(data).hexdigest()},
                          separators=(",", ":"))
        # The driver cuts 45 characters (hash and line ends) off the text before the prompt.
        return data + (meta + "\r\n" + hashlib.sha1(meta.encode()).hexdigest() + "\r\n\r\n>").encode()

    def handle_misa(self, line, w):
        n = [int(v) if v.lstrip("-").isdigit() else 0 for v in w[1:]]
        if w[0] == "ID":
            return (self.id_line() + "\r\n>").encode()
        if w[0] == "RESET":
            return None
        if line.strip() == "Factory on snri307":
            return b"Factory mode on\r\n>"
        if w[0] == "SERIALNUM":
            return ("Serial: %s\r\n>" % self.serial).encode()
        if w[0] == "STATUS":
            return (self.status_text() + ">").encode()
        if w[0] == "status":
            return self.hashed({"JsonSchemaVersion": 1, "Interlock1": 1, "Interlock2": 1, "InstrumentSafe": True,
                                "LinuxTimeUTC": int(time.time()), "LaserTempSet": "%.1f" % self.temp_set,
                                "LaserTempActual": "%.1f" % self.laser_temperature(), "Verbose": False,
                                "AmbientTemp": 22})
        if w[0] == "configuration":
            return self.hashed({"JsonSchemaVersion": 1, "Model": self.model, "SerialNumber": self.serial,
                                "Name": "WelnoRio simulator", "Bluetooth": "Off", "WaveLength": 785,
                                "PixelCount": self.pixels, "WavenumberCount": self.pixels,
                                "LaserTime": round(self.laser_seconds, 1), "RasterTime": 0,
                                "BatteryVoltage": 0, "BatteryCurrent": 0})
        if w[0] == "acquire" and len(n) >= 4:
            # acquire <power> <dark too> <division> <ms> 0 <async> <averages> 0 <metadata>
            n += [0] * (9 - len(n))
            self.power, self.int_ms = max(0, min(5, n[0])), max(1, n[3])
            averages = max(1, n[6])
            time.sleep(self.int_ms * averages / 1000.0)
            self.frames[0] = self.frame(self.power / 5.0, self.int_ms, averages)
            if n[1]:
                self.frames[1] = self.frame(0.0, self.int_ms, averages)
            return self.frame_reply(self.frames[0], n[8], averages)
        if w[0] == "lastspectrum":
            # lastspectrum <0 sample | 1 dark> <metadata>
            n += [0, 0]
            which = 1 if n[0] == 1 else 0
            return self.frame_reply(self.frames[which] or self.frame(0.0, self.int_ms), n[1])
        return b"ERROR unknown command\r\n>"


def write_all(fd, data):
    while data:
        data = data[os.write(fd, data):]


def main():
    parser = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    parser.add_argument("--model", choices=sorted(MODELS), default="sierra")
    parser.add_argument("--spectrum", help="CSV wavenumber,intensity (default: polystyrene lines)")
    parser.add_argument("--link", help="make this symlink point at the pty")
    parser.add_argument("--serial", help="serial number (default per model)")
    parser.add_argument("--firmware", help="firmware version (default per model)")
    parser.add_argument("--counts", type=float, default=20000.0,
                        help="counts per second of the input's highest point at full power")
    parser.add_argument("--dark", type=float, default=1500.0, help="dark offset in counts")
    parser.add_argument("--noise", type=float, default=1.0, help="noise scale (0: none)")
    parser.add_argument("--standard", default=",".join(str(s) for s in STANDARD),
                        help="peaks (cm-1) of the calibration standard whose pixel positions are printed")
    parser.add_argument("--verbose", action="store_true", help="log commands on stderr")
    args = parser.parse_args()

    device = Device(args)
    master, slave = os.openpty()
    tty.setraw(slave)  # the simulator keeps the slave open, so closing the port never hangs the pty up
    path = os.ttyname(slave)
    if args.link:
        if os.path.islink(args.link):
            os.unlink(args.link)
        os.symlink(path, args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(path, flush=True)
    print("model %s serial %s firmware %s; Calibration points (pixels of %s cm-1): %s" % (
        args.model, device.serial, device.firmware, args.standard,
        "".join("%.1f," % device.pixel(float(s)) for s in args.standard.split(","))), flush=True)
    try:
        line, previous = b"", b""
        while True:
            for byte in os.read(master, 4096):
                byte = bytes([byte])
                if byte == b"\n" and previous == b"\r":
                    previous = b""
                    continue
                previous = byte
                if byte not in (b"\r", b"\n"):
                    line += byte
                    continue
                command, line = line.decode("latin-1"), b""
                if args.verbose:
                    print("<< %r" % command, file=sys.stderr, flush=True)
                try:
                    reply = device.handle(command)
                except (ValueError, IndexError):
                    reply = b"ERROR bad argument\r\n>"
                if reply is None:  # RESET: reboot, forget what came meanwhile, then announce
                    device.reset()
                    time.sleep(1.0)
                    os.set_blocking(master, False)
                    try:
                        while os.read(master, 4096):
                            pass
                    except BlockingIOError:
                        pass
                    os.set_blocking(master, True)
                    line, reply = b"", b"Ready\r\n>"
                    write_all(master, reply)
                    break
                write_all(master, reply)
    finally:
        if args.link and os.path.islink(args.link):
            os.unlink(args.link)


if __name__ == "__main__":
    main()
