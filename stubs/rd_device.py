#!/usr/bin/env python3
"""Stand-in for an RD06/RD07 data device on a serial port (not the real device).

It opens a pseudo-terminal, keeps its slave side open in raw mode and links it at a path
(default /dev/ttyUSB0). It answers, from its own stored state, the text commands the program's
DeviceService sends, the configuration-file frames of ReadWriteConfigureBinaryFileService, and
after "#DU" it acts as a bootloader's YMODEM receiver. Each line it receives is printed on its
standard output. Python 3 standard library only.

  rd_device.py [--link /dev/ttyUSB0] [--type RD06_GSM] [--ver 3.25] [--imei 861234567890123]
               [--password-enabled] [--password 000000] [--debugging]
               [--conf FILE] [--conf-out FILE] [--dfu-dir DIR] [--spoil-dae]
"""
import argparse
import os
import select
import signal
import sys
import time
import tty

SOH, STX, EOT, ACK, NAK, CAN = 0x01, 0x02, 0x04, 0x06, 0x15, 0x18
PACKAGE_SIZE = 256


def crc16(data, crc=0):
    """CRC-16 CCITT (polynomial 0x1021, most significant bit first), initial value 0."""
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else (crc << 1)
            crc &= 0xFFFF
    return crc


def frame(text_fields, raw=b''):
    """@TYPE,field,...,<checksum>#\\r\\n: the checksum covers "@" through the last comma."""
    body = b'@' + b''.join(f.encode() + b',' for f in text_fields) + (raw + b',' if raw else b'')
    return body + b'%04X' % crc16(body) + b'#\r\n'


def default_settings():
    return {
        'APN': 'internet', 'APNUser': '', 'APNPassword': '', 'APNType': '0', 'AuthType': '0',
        'IP': '127.0.0.1', 'Port': '5000', 'Interval': '60', 'TCP': '0',
        'BaudRate': '9600', 'WordLength': '8', 'StopBits': '1', 'Parity': '0',
        'RS485': '0', 'Address': '01', 'Reread': '0', 'Alive': '30',
        'Http': '00', 'Proxy': '00', 'ProxyIP': '', 'ProxyPort': '0',
        'DeviceID': '', 'Lan': '1', 'WiFiName': '', 'WiFiPassword': '', 'Tags': [],
    }


class Device:
    def __init__(self, args, fd):
        self.args = args
        self.fd = fd
        self.buffer = b''
        self.settings = default_settings()
        self.debug = False
        self.configuration = False
        self.ymodem = None
        self.written = {}
        hw = args.type.upper().split('_')
        self.is4g = '4G' in hw
        self.iswifi = 'WIFI/LAN' in hw or 'WIFI' in hw

    # ---- output -------------------------------------------------------------------------
    def send(self, data):
        os.write(self.fd, data)

    def reply(self, lines, status):
        self.send(''.join('%s\r\n' % l for l in lines + [status]).encode())

    # ---- input --------------------------------------------------------------------------
    def feed(self, data):
        self.buffer += data
        while self.buffer:
            if self.ymodem is not None:
                if not self.ymodem_step():
                    return
            elif self.buffer[:1] == b'@':
                if not self.frame_step():
                    return
            else:
                end = self.buffer.find(b'\n')
                if end < 0:
                    return
                line = self.buffer[:end].decode('ascii', 'replace').strip('\r')
                self.buffer = self.buffer[end + 1:]
                if line:
                    print('RX', line, flush=True)
                    if self.debug:
                        self.send(('DEBUG rx: %s\r\n' % line).encode())
                    self.command(line)

    # ---- text commands ------------------------------------------------------------------
    def command(self, line):
        if line == '#Debug,Exit':
            self.debug = False
            self.reply([], '@Debug,OK#')
        elif line == '#Configuration':
            self.configuration = True
            self.reply([], '@Configuration,OK#')
        elif line == '#Configuration,Exit':
            self.configuration = False
        elif line == '#Debug':
            self.debug = True
        elif line == '#SystemInfo':
            lines = ['Type: ' + self.args.type, 'Ver: ' + self.args.ver, 'IMEI: ' + self.args.imei,
                     'Password: ' + ('Enable' if self.args.password_enabled else 'Disable'),
                     'Mode: ' + ('Configuration' if self.configuration else 'Working'),
                     'Debugging: ' + ('Enable' if self.args.debugging else 'Disable')]
            if self.iswifi:
                lines.append('WIFI Type: ' + self.args.type.split('_')[-1])
            self.reply(lines, '@SystemInfo,OK#')
        elif line.startswith('#Password,'):
            ok = line.split(',', 1)[1] == self.args.password
            self.reply([], '@Password,%s#' % ('OK' if ok else 'ERROR'))
        elif line == '#DU':
            self.ymodem = {'state': 'start', 'last': 0, 'name': None, 'size': 0, 'data': b''}
        elif line.startswith('#D5'):
            code = line[3:]
            lines = self.read_setting(code)
            if lines is None:
                self.reply([], '@CMD,%s,ERROR#' % code)
            else:
                self.reply(lines, '@CMD,%s,OK#' % code)
        elif line.startswith('*') and line.endswith('#'):
            fields = line[1:-1].split(',')
            code = fields[1] if len(fields) > 1 else ''
            if fields[0] != self.args.password or not self.write_setting(code, fields[2:]):
                self.reply([], '@CMD,%s,ERROR#' % code)
            else:
                self.reply([], '@CMD,%s,OK#' % code)
        else:
            self.reply([], '@ERROR#')

    def read_setting(self, code):
        s = self.settings
        if code == '011':
            lines = ['APNnumber: ' + s['APN'], 'Username: ' + s['APNUser'], 'Password: ' + s['APNPassword']]
            if self.is4g:
                lines += ['APN Type: ' + s['APNType'], 'Auth Type: ' + s['AuthType']]
            return lines
        if code == '015':
            return ['IP/Domain Name: ' + s['IP'], 'Port: ' + s['Port']]
        if code == '018':
            return ['timeinterval: ' + s['Interval']]
        if code == '019':
            return ['TCP: ' + s['TCP']]
        if code == '040':
            return ['BaudRate: ' + s['BaudRate'], 'WordLength: ' + s['WordLength'],
                    'StopBits: ' + s['StopBits'], 'Parity: ' + s['Parity']]
        if code == '041':
            return ['state: ' + s['RS485']]
        if code == '042':
            return ['Add: ' + s['Address']]
        if code == '043':
            return ['time: ' + s['Reread']]
        if code == '044':
            return ['time: ' + s['Alive']]
        if code == '200':
            return ['state: ' + s['Http']]
        if code == '201':
            return ['state: ' + s['Proxy'], 'IP/Domain Name: ' + s['ProxyIP'], 'Port: ' + s['ProxyPort']]
        if code == '147':
            return [
                'Type:%02d Channel:%s Tag ID:%s' % (int(t), c.zfill(2), i) for t, c, i in s['Tags']]
        if code == '002':
            return ['IMEI: ' + (s['DeviceID'] or self.args.imei)]
        if code == '005':
            return ['Type: ' + ('LAN' if s['Lan'] == '1' else 'WIFI')]
        if code == '050':
            return ['Name: ' + s['WiFiName'], 'Password: ' + s['WiFiPassword']]
        return None

    def write_setting(self, code, f):
        s = self.settings
        try:
            if code == '011':
                s['APN'], s['APNUser'], s['APNPassword'] = f[0], f[1], f[2]
                if len(f) > 4:
                    s['APNType'], s['AuthType'] = f[3], f[4]
            elif code == '015':
                s['IP'], s['Port'] = f[1], f[2]
            elif code in ('018', '019', '041', '042', '043', '044'):
                key = {'018': 'Interval', '019': 'TCP', '041': 'RS485', '042': 'Address',
                       '043': 'Reread', '044': 'Alive'}[code]
                s[key] = f[0]
            elif code == '040':
                s['BaudRate'], s['WordLength'], s['StopBits'], s['Parity'] = f[:4]
            elif code == '200':
                s['Http'] = '01' if f[0] == '1' else '00'
            elif code == '201':
                s['Proxy'] = '01' if f[0] == '1' else '00'
                s['ProxyIP'], s['ProxyPort'] = f[1], f[2]
            elif code == '146':
                # Saves the settings; the tag list is written anew by the 144 lines that follow.
                s['Tags'] = []
            elif code == '144':
                s['Tags'].append((f[0], f[1], f[2]))
            elif code == '002':
                s['DeviceID'] = f[0]
            elif code == '005':
                s['Lan'] = f[0]
            elif code == '050':
                s['WiFiName'], s['WiFiPassword'] = f[0], f[1]
            elif code == '500':
                self.settings = default_settings()
            elif code == '990' and f == ['099']:
                self.debug = False
                self.configuration = False
            else:
                return False
            return True
        except (IndexError, ValueError):
            return False

    # ---- configuration-file frames ------------------------------------------------------
    def frame_step(self):
        """Takes one whole frame off the buffer; False while it is still incomplete."""
        buf = self.buffer
        if buf.startswith(b'@DAW,'):
            parts = buf.split(b',', 3)
            if len(parts) < 4:
                return False
            try:
                length = int(parts[2])
            except ValueError:
                self.buffer = b''
                return True
            start = len(parts[0]) + len(parts[1]) + len(parts[2]) + 3
            end = buf.find(b'#\r\n', start + length)
            if end < 0:
                return False
            raw = buf[start:start + length]
        else:
            end = buf.find(b'#\r\n')
            if end < 0:
                return False
            raw = None
        whole = buf[:end]
        self.buffer = buf[end + 3:]
        comma = whole.rfind(b',')
        body, crc = whole[:comma + 1], whole[comma + 1:]
        print('RX', whole[:40], flush=True)
        if crc != b'%04X' % crc16(body):
            print('RX bad checksum', flush=True)
            return True
        fields = body[1:-1].split(b',') if raw is None else body[1:].split(b',', 3)[:3]
        self.on_frame(fields[0].decode(), [x.decode('ascii', 'replace') for x in fields[1:]], raw)
        return True

    def on_frame(self, kind, fields, raw):
        conf = b''
        if self.args.conf and os.path.exists(self.args.conf):
            with open(self.args.conf, 'rb') as f:
                conf = f.read()
        packages = [conf[i:i + PACKAGE_SIZE] for i in range(0, len(conf), PACKAGE_SIZE)]
        if kind == 'UPR':
            n = str(len(packages))
            self.send(frame(['UPS', n, n, n, n]))
        elif kind == 'RER':
            n = int(fields[0])
            out = frame(['DAE', str(n), str(n), str(len(packages[n - 1]))], packages[n - 1])
            if self.args.spoil_dae:
                out = out[:-7] + (b'0000' if out[-7:-3] != b'0000' else b'FFFF') + b'#\r\n'
            self.send(out)
        elif kind == 'UPW':
            self.send(frame(['UPD', '000000', '1', str(PACKAGE_SIZE)]))
        elif kind == 'VEW':
            self.written = {'count': int(fields[0]), 'packages': {}}
            self.send(frame(['REW', fields[0], '1']))
        elif kind == 'DAW':
            n = int(fields[0])
            self.written['packages'][n] = raw
            count = self.written['count']
            if n >= count and all(i in self.written['packages'] for i in range(1, count + 1)):
                with open(self.args.conf_out or self.args.conf, 'wb') as f:
                    f.write(b''.join(self.written['packages'][i] for i in range(1, count + 1)))
                self.send(frame(['END']))
            else:
                self.send(frame(['REW', str(count), str(n + 1)]))
        # END, ERR and others need no answer.

    # ---- YMODEM receiver ----------------------------------------------------------------
    def ymodem_tick(self):
        """Asks for the next file with 'C' while no block 0 has come."""
        if self.ymodem is not None and self.ymodem['state'] in ('start', 'end') \
                and time.time() - self.ymodem['last'] >= 1:
            self.ymodem['last'] = time.time()
            self.send(b'C')

    def ymodem_step(self):
        y = self.ymodem
        buf = self.buffer
        first = buf[0]
        if first == EOT and y['state'] == 'data':
            self.buffer = buf[1:]
            self.send(bytes([ACK]))
            y['state'] = 'end'
            y['last'] = 0
            self.ymodem_tick()
            return True
        if first == CAN:
            self.buffer = b''
            self.ymodem = None
            return False
        if first not in (SOH, STX):
            # Text the program still sends while it closes its port, and other noise.
            self.buffer = buf[1:]
            return True
        size = 128 if first == SOH else 1024
        if len(buf) < 3 + size + 2:
            return False
        number, check, data = buf[1], buf[2], buf[3:3 + size]
        crc = (buf[3 + size] << 8) | buf[4 + size]
        self.buffer = buf[5 + size:]
        if number != 0xFF - check or crc != crc16(data):
            self.send(bytes([NAK]))
            return True
        if y['state'] == 'start' and number == 0:
            name, _, rest = data.partition(b'\0')
            y['name'] = name.decode()
            y['size'] = int(rest.split(b'\0')[0].split(b' ')[0] or b'0')
            y['state'] = 'data'
            y['expect'] = 1
            self.send(bytes([ACK]) + b'C')
        elif y['state'] == 'data' and number == y['expect'] & 0xFF:
            y['data'] += data
            y['expect'] += 1
            self.send(bytes([ACK]))
        elif y['state'] == 'data' and number == (y['expect'] - 1) & 0xFF:
            self.send(bytes([ACK]))  # a repeat of the block already taken
        elif y['state'] == 'end' and number == 0:
            self.send(bytes([ACK]))
            os.makedirs(self.args.dfu_dir, exist_ok=True)
            with open(os.path.join(self.args.dfu_dir, y['name']), 'wb') as f:
                f.write(y['data'][:y['size']])
            print('DFU received', y['name'], y['size'], flush=True)
            self.ymodem = None
            self.debug = False
            self.configuration = False
        else:
            self.send(bytes([NAK]))
        return True


def main():
    p = argparse.ArgumentParser(description='Stand-in for an RD06/RD07 device')
    p.add_argument('--link', default='/dev/ttyUSB0')
    p.add_argument('--type', default='RD06_GSM')
    p.add_argument('--ver', default='3.25')
    p.add_argument('--imei', default='861234567890123')
    p.add_argument('--password-enabled', action='store_true')
    p.add_argument('--password', default='000000')
    p.add_argument('--debugging', action='store_true')
    p.add_argument('--conf', help='configuration file the device serves')
    p.add_argument('--conf-out', help='where a written configuration file is stored (default --conf)')
    p.add_argument('--dfu-dir', default='.', help='folder where a firmware upload is stored')
    p.add_argument('--spoil-dae', action='store_true', help='send DAE frames with a wrong checksum')
    args = p.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)

    def stop(*_):
        raise SystemExit(0)
    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)

    device = Device(args, master)
    print('READY', args.link, os.ttyname(slave), flush=True)
    try:
        while True:
            ready, _, _ = select.select([master], [], [], 0.2)
            if ready:
                device.feed(os.read(master, 4096))
            device.ymodem_tick()
    finally:
        if os.path.islink(args.link):
            os.remove(args.link)
        os.close(slave)


if __name__ == '__main__':
    main()
