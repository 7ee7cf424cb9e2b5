#!/usr/bin/env python3
"""Stand-in for SQL Server, which cannot be had here: a small TDS 7.4 server on this machine that hands
the SQL it is sent to SQLite. One SQLite file a catalog (rfyV10.db, triaLog.db) in the data folder,
created from SCHEMA_FOLDER/<catalog>.sql the first time the catalog is used.

    python3 stubs/tds_server.py DATA_FOLDER SCHEMA_FOLDER [PORT]      (port 1433 unless given)
"""
import datetime, os, re, socketserver, sqlite3, struct, sys, threading

DATA, SCHEMA = sys.argv[1], sys.argv[2]
PORT = int(sys.argv[3]) if len(sys.argv) > 3 else 1433
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General, case and accent insensitive
EPOCH = datetime.datetime(1900, 1, 1)
CREATING = threading.Lock()
sqlite3.register_converter('datetime', lambda b: datetime.datetime.fromisoformat(b.decode()))


def text(s):
    return s.encode('utf-16-le')


def b_varchar(s):
    return bytes([len(s)]) + text(s)


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(token, status, count):
    return struct.pack('<BHHQ', token, status, 0, count)


def statements(sql):
    part = ''
    for piece in sql.split(';'):
        part += piece + ';'
        if sqlite3.complete_statement(part):
            if part.strip(' \t\r\n;'):
                yield part
            part = ''
    if part.strip(' \t\r\n;'):
        yield part


def read_value(d, pos):
    """One RPC parameter value (TYPE_INFO and data) at pos: (Python value, next pos)."""
    kind = d[pos]
    if kind == 0xE7:  # nvarchar
        maxlen, = struct.unpack_from('<H', d, pos + 1)
        pos += 8
        if maxlen != 0xFFFF:
            n, = struct.unpack_from('<H', d, pos)
            if n == 0xFFFF:
                return None, pos + 2
            return d[pos + 2:pos + 2 + n].decode('utf-16-le'), pos + 2 + n
        total, = struct.unpack_from('<Q', d, pos)  # nvarchar(max): chunks up to a zero length
        pos, raw = pos + 8, b''
        if total == 0xFFFFFFFFFFFFFFFF:
            return None, pos
        while True:
            n, = struct.unpack_from('<I', d, pos)
            raw, pos = raw + d[pos + 4:pos + 4 + n], pos + 4 + n
            if n == 0:
                return raw.decode('utf-16-le'), pos
    scale = 0
    if kind in (0x6A, 0x6C):  # decimal, numeric: max length, precision, scale
        scale, pos = d[pos + 3], pos + 4
    else:  # int, bit, float, datetime: max length
        pos += 2
    n, raw, pos = d[pos], d[pos + 1:pos + 1 + d[pos]], pos + 1 + d[pos]
    if n == 0:
        return None, pos
    if kind == 0x26:
        return int.from_bytes(raw, 'little', signed=True), pos
    if kind == 0x68:
        return raw[0], pos
    if kind == 0x6D:
        return struct.unpack('<d' if n == 8 else '<f', raw)[0], pos
    if kind == 0x6F:
        days, ticks = struct.unpack('<iI', raw)
        return (EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))).isoformat(' '), pos
    number = int.from_bytes(raw[1:], 'little') * (1 if raw[0] else -1)
    return (number / 10 ** scale if scale else number), pos


def table(description, rows):
    """COLMETADATA and ROW tokens; a column's type is that of its values (nvarchar when they differ)."""
    kinds, out = [], b'\x81' + struct.pack('<H', len(description))
    for i, column in enumerate(description):
        values = [row[i] for row in rows if row[i] is not None]
        kind = type(values[0]) if values and all(type(v) is type(values[0]) for v in values) else str
        if kind is int and any(not -2 ** 31 <= v < 2 ** 31 for v in values):
            kind = 'bigint'
        kinds.append(kind)
        info = {int: b'\x26\x04', 'bigint': b'\x26\x08', float: b'\x6d\x08',
                datetime.datetime: b'\x6f\x08'}.get(kind, b'\xe7\x40\x1f' + COLLATION)
        out += struct.pack('<IH', 0, 1) + info + b_varchar(column[0])
    for row in rows:
        out += b'\xd1'
        for kind, v in zip(kinds, row):
            if v is None:
                out += b'\xff\xff' if kind is str else b'\x00'
            elif kind is int:
                out += struct.pack('<Bi', 4, v)
            elif kind == 'bigint':
                out += struct.pack('<Bq', 8, v)
            elif kind is float:
                out += struct.pack('<Bd', 8, v)
            elif kind is datetime.datetime:
                t = v - EPOCH
                out += struct.pack('<BiI', 8, t.days, round((t.seconds + t.microseconds / 1e6) * 300))
            else:
                out += struct.pack('<H', len(text(str(v)))) + text(str(v))
    return out


class Connection(socketserver.BaseRequestHandler):
    def receive(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def handle(self):
        self.packet_size, self.db = 4096, None
        answers = {0x12: self.prelogin, 0x10: self.login, 0x01: self.batch, 0x03: self.rpc, 0x0E: self.transaction}
        try:
            while True:
                data, kind, reset = b'', None, False
                while True:  # one message: packets up to the one marked end of message
                    kind, status, length = struct.unpack('>BBH', self.receive(8)[:4])
                    data += self.receive(length - 8)
                    reset |= bool(status & 0x08)
                    if status & 0x01:
                        break
                if reset and self.db.in_transaction:  # a pooled connection handed out again
                    self.db.rollback()
                self.send(answers[kind](data))
        except EOFError:
            pass

    def send(self, payload):
        size = self.packet_size - 8
        for number, start in enumerate(range(0, len(payload), size)):
            chunk = payload[start:start + size]
            last = start + size >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', 0x04, int(last), len(chunk) + 8, 0, (number + 1) % 256, 0) + chunk)

    def prelogin(self, data):
        options = [(0, bytes([15, 0, 7, 208, 0, 0])), (1, b'\x02'), (2, b'\x00'), (4, b'\x00')]  # encryption NOT_SUP
        head, body = b'', b''
        for token, value in options:
            head += struct.pack('>BHH', token, 5 * len(options) + 1 + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self, data):
        self.packet_size, = struct.unpack_from('<I', data, 8)
        start, length = struct.unpack_from('<HH', data, 68)
        catalog = data[start:start + 2 * length].decode('utf-16-le')
        path = os.path.join(DATA, catalog + '.db')
        with CREATING:
            new = not os.path.exists(path)
            self.db = sqlite3.connect(path, isolation_level=None, timeout=10, check_same_thread=False,
                                      detect_types=sqlite3.PARSE_DECLTYPES)
            if new:
                with open(os.path.join(SCHEMA, catalog + '.sql')) as schema:
                    self.db.executescript(schema.read())
        ack = b'\x01\x74\x00\x00\x04' + b_varchar('tds_server') + bytes([15, 0, 7, 208])
        return (envchange(1, b_varchar(catalog), b_varchar('master'))
                + envchange(7, b'\x05' + COLLATION, b'\x00')
                + envchange(4, b_varchar(str(self.packet_size)), b_varchar('4096'))
                + b'\xad' + struct.pack('<H', len(ack)) + ack + done(0xFD, 0, 0))

    def batch(self, data):
        headers, = struct.unpack_from('<I', data)
        return self.run(data[headers:].decode('utf-16-le'), {}, 0xFD)

    def rpc(self, data):
        """sp_executesql: the statement, the parameters' declaration, then the parameters."""
        pos, = struct.unpack_from('<I', data)
        name_length, = struct.unpack_from('<H', data, pos)
        pos += 2 + (2 if name_length == 0xFFFF else 2 * name_length) + 2
        params = []
        while pos < len(data):
            name = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16-le')
            value, pos = read_value(data, pos + 2 + 2 * data[pos])
            params.append((name, value))
        values = {name[1:]: value for name, value in params[2:]}
        return self.run(params[0][1], values, 0xFF) + b'\x79' + struct.pack('<i', 0) + done(0xFE, 0, 0)

    def transaction(self, data):
        request, = struct.unpack_from('<H', data, struct.unpack_from('<I', data)[0])
        descriptor = b'\x08' + struct.pack('<Q', 1)
        if request == 5:  # begin
            self.db.execute('BEGIN')
            return envchange(8, descriptor, b'\x00') + done(0xFD, 0, 0)
        self.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
        return envchange(9 if request == 7 else 10, b'\x00', descriptor) + done(0xFD, 0, 0)

    def run(self, sql, values, token):
        sql = re.sub(r'\bdbo\.', '', sql, flags=re.I)
        sql = re.sub(r'\s*\bSELECT\s+SCOPE_IDENTITY\(\)', '; SELECT last_insert_rowid()', sql, flags=re.I)
        parts, out = list(statements(sql)), b''
        try:
            for i, statement in enumerate(parts):
                more = int(i < len(parts) - 1 or token == 0xFF)
                if re.match(r'\s*SET\s', statement, re.I):  # session options such as DateFormat
                    out += done(token, more, 0)
                    continue
                cursor = self.db.execute(statement, values)
                if cursor.description:
                    rows = cursor.fetchall()
                    out += table(cursor.description, rows) + done(token, 0x10 | more, len(rows))
                else:
                    out += done(token, 0x10 | more, max(cursor.rowcount, 0))
        except sqlite3.Error as e:
            error = (struct.pack('<iBBH', 50000, 1, 16, len(str(e))) + text(str(e))
                     + b_varchar('tds_server') + b_varchar('') + struct.pack('<i', 1))
            out += b'\xaa' + struct.pack('<H', len(error)) + error + done(token, 0x02, 0)
        return out or done(token, 0, 0)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


if __name__ == '__main__':
    os.makedirs(DATA, exist_ok=True)
    Server(('127.0.0.1', PORT), Connection).serve_forever()
