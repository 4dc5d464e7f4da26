#!/usr/bin/env python3
"""SQL Server stand-in for SystemCore's tests: a small TDS 7.4 server on 127.0.0.1 that hands the SQL
on to SQLite, so the work is done for real.

    tds.py PORT DATABASE_FILE

It speaks what System.Data.SqlClient sends for CSqlDatabase: PRELOGIN (no encryption), LOGIN7, SQL
batches, RPC of sp_executesql and of a procedure by name (input and output parameters, a return
status), transaction-manager begin/commit/rollback and attention. Statements run in SQLite with the
parameters bound by name (SQLite reads @name itself); result sets go back with column types that
fit their values, DML with its row count, and a failing statement as an ERROR token.
"CREATE PROCEDURE name @p type [OUTPUT], ... AS stmt; stmt" keeps a procedure; in its body (and in
sp_executesql text) "SET @p = expr", "SELECT @p = expr ..." and "RETURN n" work as in T-SQL.
"""
import datetime
import decimal
import re
import socketserver
import sqlite3
import struct
import sys
import threading
import uuid

SQL_BATCH, RPC, REPLY, ATTENTION, TRANSACTION_MANAGER, LOGIN7, PRELOGIN = 1, 3, 4, 6, 14, 16, 18
PACKET_SIZE = 4096
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
EXECUTESQL_PROCID = 10
TEXT_TYPES = (0xE7, 0xEF, 0xA7, 0xAF)  # nvarchar, nchar, varchar, char
BINARY_TYPES = (0xA5, 0xAD)            # varbinary, binary
EPOCH_1900 = datetime.datetime(1900, 1, 1)

procedures = {}  # name (lower case) -> (declared parameters, body statements)
procedures_lock = threading.Lock()


class SqlError(Exception):
    pass


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def token(code, body):
    return bytes([code]) + struct.pack('<H', len(body)) + body


def done(code, status, curcmd=0, count=0):
    return struct.pack('<BHHQ', code, status, curcmd, count)


def error(message, number=50000):
    body = struct.pack('<iBB', number, 1, 16) + us_varchar(message) + b_varchar('stand-in') + b_varchar('') + struct.pack('<i', 1)
    return token(0xAA, body)


# ---------------------------------------------------------------- types and values

def read_type_info(data, pos):
    start, code = pos, data[pos]
    info = {'code': code}
    pos += 1
    if code in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24):  # intn, bitn, floatn, moneyn, datetimen, guid
        info['size'] = data[pos]
        pos += 1
    elif code in (0x6A, 0x6C):  # decimal, numeric
        info['size'], info['scale'] = data[pos], data[pos + 2]
        pos += 3
    elif code in TEXT_TYPES:
        info['size'] = struct.unpack_from('<H', data, pos)[0]
        pos += 7  # and the collation
    elif code in BINARY_TYPES:
        info['size'] = struct.unpack_from('<H', data, pos)[0]
        pos += 2
    else:
        raise SqlError('The stand-in does not take parameters of TDS type 0x%02X.' % code)
    info['raw'] = bytes(data[start:pos])
    return info, pos


def read_value(info, data, pos):
    code = info['code']
    if code in TEXT_TYPES or code in BINARY_TYPES:
        if info['size'] == 0xFFFF:  # PLP: total length, then chunks up to a zero-length one
            total = struct.unpack_from('<Q', data, pos)[0]
            pos += 8
            if total == 0xFFFFFFFFFFFFFFFF:
                return None, pos
            raw = b''
            while True:
                length = struct.unpack_from('<I', data, pos)[0]
                pos += 4
                if length == 0:
                    break
                raw += data[pos:pos + length]
                pos += length
        else:
            length = struct.unpack_from('<H', data, pos)[0]
            pos += 2
            if length == 0xFFFF:
                return None, pos
            raw = bytes(data[pos:pos + length])
            pos += length
        if code in (0xE7, 0xEF):
            return raw.decode('utf-16-le'), pos
        return (raw.decode('cp1252') if code in TEXT_TYPES else raw), pos
    length = data[pos]
    pos += 1
    raw = bytes(data[pos:pos + length])
    pos += length
    if length == 0:
        return None, pos
    if code == 0x26:
        return int.from_bytes(raw, 'little', signed=length > 1), pos
    if code == 0x68:
        return int(raw[0] != 0), pos
    if code == 0x6D:
        return struct.unpack('<d' if length == 8 else '<f', raw)[0], pos
    if code in (0x6A, 0x6C):
        value = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-info['scale'])
        return (value if raw[0] else -value), pos
    if code == 0x6E:
        cents = struct.unpack('<i', raw)[0] if length == 4 else (struct.unpack('<i', raw[:4])[0] << 32) | struct.unpack('<I', raw[4:])[0]
        return decimal.Decimal(cents).scaleb(-4), pos
    if code == 0x6F:
        if length == 4:
            days, minutes = struct.unpack('<HH', raw)
            return EPOCH_1900 + datetime.timedelta(days=days, minutes=minutes), pos
        days, ticks = struct.unpack('<iI', raw)
        return EPOCH_1900 + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3)), pos
    return str(uuid.UUID(bytes_le=raw)), pos


def write_value(info, value):
    code, size = info['code'], info['size']
    if code in TEXT_TYPES or code in BINARY_TYPES:
        if value is None:
            return b'\xff' * (8 if size == 0xFFFF else 2)
        if code in BINARY_TYPES:
            raw = bytes(value)
        else:
            raw = str(value).encode('utf-16-le' if code in (0xE7, 0xEF) else 'cp1252', 'replace')
        if size == 0xFFFF:
            return struct.pack('<Q', len(raw)) + (struct.pack('<I', len(raw)) + raw if raw else b'') + b'\0\0\0\0'
        raw = raw[:size]
        return struct.pack('<H', len(raw)) + raw
    if value is None:
        return b'\0'
    if code == 0x26:
        return bytes([size]) + int(value).to_bytes(size, 'little', signed=size > 1)
    if code == 0x68:
        return b'\x01' + bytes([1 if value else 0])
    if code == 0x6D:
        return bytes([size]) + struct.pack('<d' if size == 8 else '<f', float(value))
    if code in (0x6A, 0x6C):
        scaled = int(decimal.Decimal(str(value)).scaleb(info['scale']).to_integral_value())
        return bytes([size, 1 if scaled >= 0 else 0]) + abs(scaled).to_bytes(size - 1, 'little')
    if code == 0x6E:
        cents = int(decimal.Decimal(str(value)).scaleb(4).to_integral_value())
        return bytes([size]) + (struct.pack('<i', cents) if size == 4 else struct.pack('<iI', cents >> 32, cents & 0xFFFFFFFF))
    if code == 0x6F:
        moment = value if isinstance(value, datetime.datetime) else datetime.datetime.fromisoformat(str(value))
        since = moment - EPOCH_1900
        if size == 4:
            return b'\x04' + struct.pack('<HH', since.days, since.seconds // 60)
        return b'\x08' + struct.pack('<iI', since.days, round((since.seconds + since.microseconds / 1e6) * 300))
    return b'\x10' + uuid.UUID(str(value)).bytes_le


def column_type(values):
    """A TDS type that fits every value of a result column."""
    kinds = {type(value) for value in values if value is not None}
    if kinds and kinds <= {int}:
        size = 4 if all(-2 ** 31 <= value < 2 ** 31 for value in values if value is not None) else 8
        return {'code': 0x26, 'size': size, 'raw': bytes([0x26, size])}
    if kinds and kinds <= {int, float}:
        return {'code': 0x6D, 'size': 8, 'raw': b'\x6d\x08'}
    if kinds and kinds <= {bytes}:
        size = 8000 if all(len(value) <= 8000 for value in values if value is not None) else 0xFFFF
        return {'code': 0xA5, 'size': size, 'raw': b'\xa5' + struct.pack('<H', size)}
    size = 8000 if all(len(str(value)) <= 4000 for value in values if value is not None) else 0xFFFF
    return {'code': 0xE7, 'size': size, 'raw': b'\xe7' + struct.pack('<H', size) + COLLATION}


def sqlite_value(value):
    if isinstance(value, decimal.Decimal):
        return float(value)
    if isinstance(value, datetime.datetime):
        return value.isoformat(sep=' ')
    return value


# ---------------------------------------------------------------- statements

def split_statements(sql):
    statements, current = [], ''
    for part in sql.split(';'):
        current += part + ';'
        if sqlite3.complete_statement(current):
            if current.strip(' \t\r\n;'):
                statements.append(current.strip(' \t\r\n;'))
            current = ''
    if current.strip(' \t\r\n;'):
        statements.append(current.strip(' \t\r\n;'))
    return statements


CREATE_PROCEDURE = re.compile(r'^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)\s*(.*?)\bAS\b(.*)$', re.I | re.S)
DECLARED_PARAMETER = re.compile(r'@(\w+)\s+[\w\s(),]*?(?:=\s*([^,\s]+))?\s*(OUT(?:PUT)?)?\s*(?:,|$)', re.I)
ASSIGN = re.compile(r'^(SET|SELECT)\s+@(\w+)\s*=\s*(.*)$', re.I | re.S)
RETURN = re.compile(r'^RETURN\b\s*(.*)$', re.I | re.S)


def procedure_name(name):
    return name.replace('[', '').replace(']', '').split('.')[-1].lower()


def define_procedure(match):
    declared = {}
    for name, default, _ in DECLARED_PARAMETER.findall(match.group(2).strip().strip('()')):
        declared[name] = None if not default or default.upper() == 'NULL' else default.strip("'")
    with procedures_lock:
        procedures[procedure_name(match.group(1))] = (declared, split_statements(match.group(3)))


class Session:
    """One client connection: its SQLite connection and transaction."""

    def __init__(self, database):
        self.db = sqlite3.connect(database, timeout=10, isolation_level=None, check_same_thread=False)
        self.transaction = 0

    def run(self, statements, binds, done_code):
        """Runs statements with binds (updated by assignments); returns the reply tokens and the
        RETURN status. A failing statement ends the run with an ERROR token."""
        reply, status = b'', 0
        for statement in statements:
            assign, stop = ASSIGN.match(statement), RETURN.match(statement)
            params = {name: sqlite_value(value) for name, value in binds.items()}
            if assign:
                rows = self.db.execute('SELECT ' + assign.group(3), params).fetchall()
                if rows or assign.group(1).upper() == 'SET':
                    binds[assign.group(2)] = rows[-1][0] if rows else None
                continue
            if stop:
                if stop.group(1).strip():
                    status = int(self.db.execute('SELECT ' + stop.group(1), params).fetchone()[0])
                break
            cursor = self.db.execute(statement, params)
            if cursor.description is None:
                counted = cursor.rowcount >= 0 and statement.split(None, 1)[0].upper() in ('INSERT', 'UPDATE', 'DELETE', 'REPLACE')
                reply += done(done_code, DONE_MORE | (DONE_COUNT if counted else 0), 0xC3 if counted else 0, max(cursor.rowcount, 0))
                continue
            rows = cursor.fetchall()
            types = [column_type([row[i] for row in rows]) for i in range(len(cursor.description))]
            reply += b'\x81' + struct.pack('<H', len(types))
            for info, column in zip(types, cursor.description):
                reply += struct.pack('<IH', 0, 0x0001) + info['raw'] + b_varchar(column[0])
            for row in rows:
                reply += b'\xd1' + b''.join(write_value(info, value) for info, value in zip(types, row))
            reply += done(done_code, DONE_MORE | DONE_COUNT, 0xC1, len(rows))
        return reply, status

    def batch(self, sql):
        match = CREATE_PROCEDURE.match(sql)
        try:
            if match:
                define_procedure(match)
                return done(DONE, 0)
            reply, _ = self.run(split_statements(sql), {}, DONE)
        except (sqlite3.Error, SqlError, ValueError, TypeError) as failure:
            return error(str(failure)) + done(DONE, DONE_ERROR)
        return reply + done(DONE, 0)

    def rpc(self, name, params):
        binds = {}
        try:
            if name is None:
                statements = split_statements(params[0]['value'])
                params = params[2:]
            else:
                with procedures_lock:
                    declared, statements = procedures.get(procedure_name(name), (None, None))
                if declared is None:
                    raise SqlError("Could not find stored procedure '%s'." % name)
                binds.update(declared)
            for param in params:
                binds[param['name'].lstrip('@')] = param['value']
            reply, status = self.run(statements, binds, DONEINPROC)
        except (sqlite3.Error, SqlError, ValueError, TypeError) as failure:
            return error(str(failure)) + done(DONEPROC, DONE_ERROR)
        reply += b'\x79' + struct.pack('<i', status)
        for ordinal, param in enumerate(params):
            if param['status'] & 0x01:
                value = binds.get(param['name'].lstrip('@'))
                reply += (b'\xac' + struct.pack('<H', ordinal) + b_varchar(param['name']) + b'\x01'
                          + struct.pack('<IH', 0, 0x0001) + param['type']['raw'] + write_value(param['type'], value))
        return reply + done(DONEPROC, 0)

    def transaction_request(self, data):
        request = struct.unpack_from('<H', data, 0)[0]
        old = bytes([8]) + struct.pack('<Q', self.transaction)
        try:
            if request == 5:  # begin
                self.db.execute('BEGIN')
                self.transaction += 1
                return token(0xE3, b'\x08' + bytes([8]) + struct.pack('<Q', self.transaction) + b'\x00') + done(DONE, 0)
            if request in (7, 8):  # commit, rollback
                if self.db.in_transaction:
                    self.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
                return token(0xE3, bytes([9 if request == 7 else 10]) + b'\x00' + old) + done(DONE, 0)
        except sqlite3.Error as failure:
            return error(str(failure)) + done(DONE, DONE_ERROR)
        return error('The stand-in does not take transaction request %d.' % request) + done(DONE, DONE_ERROR)


# ---------------------------------------------------------------- the protocol

def parse_rpc(data):
    pos, length = 2, struct.unpack_from('<H', data, 0)[0]
    if length == 0xFFFF:
        name = None if struct.unpack_from('<H', data, pos)[0] == EXECUTESQL_PROCID else '?'
        pos += 2
    else:
        name = data[pos:pos + 2 * length].decode('utf-16-le')
        pos += 2 * length
    pos += 2  # option flags
    params = []
    while pos < len(data) and data[pos] < 0x80:
        length = data[pos]
        param = {'name': data[pos + 1:pos + 1 + 2 * length].decode('utf-16-le'), 'status': data[pos + 1 + 2 * length]}
        param['type'], pos = read_type_info(data, pos + 2 + 2 * length)
        param['value'], pos = read_value(param['type'], data, pos)
        params.append(param)
    return name, params


def login_reply():
    ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('SystemCore SQL Server stand-in') + bytes([14, 0, 0x0F, 0xA0])
    return (token(0xE3, b'\x01' + b_varchar('master') + b_varchar('master'))
            + token(0xE3, b'\x07' + bytes([5]) + COLLATION + b'\x00')
            + token(0xAD, ack)
            + token(0xE3, b'\x04' + b_varchar(str(PACKET_SIZE)) + b_varchar(str(PACKET_SIZE)))
            + done(DONE, 0))


def prelogin_reply():
    options = [(0, bytes([14, 0, 0x0F, 0xA0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    head, body = b'', b''
    for option, value in options:
        head += struct.pack('>BHH', option, 5 * len(options) + 1 + len(body), len(value))
        body += value
    return head + b'\xff' + body


class Handler(socketserver.BaseRequestHandler):
    def receive(self, size):
        data = b''
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                raise ConnectionError
            data += part
        return data

    def read_message(self):
        data, first = b'', None
        while True:
            header = self.receive(8)
            first = first or header
            data += self.receive(struct.unpack('>H', header[2:4])[0] - 8)
            if header[1] & 0x01:
                return first[0], first[1], data

    def send(self, payload):
        chunk, packet = PACKET_SIZE - 8, 1
        for start in range(0, max(len(payload), 1), chunk):
            part = payload[start:start + chunk]
            last = start + chunk >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', REPLY, 1 if last else 0, len(part) + 8, 0, packet % 256, 0) + part)
            packet += 1

    def handle(self):
        session = Session(self.server.database)
        try:
            while True:
                kind, status, data = self.read_message()
                if status & 0x08 and session.db.in_transaction:  # a pooled connection is reset
                    session.db.execute('ROLLBACK')
                if kind == PRELOGIN:
                    self.send(prelogin_reply())
                elif kind == LOGIN7:
                    self.send(login_reply())
                elif kind == ATTENTION:
                    self.send(done(DONE, DONE_ATTN))
                else:
                    body = data[struct.unpack_from('<I', data, 0)[0]:]  # past ALL_HEADERS
                    if kind == SQL_BATCH:
                        self.send(session.batch(body.decode('utf-16-le')))
                    elif kind == RPC:
                        try:
                            name, params = parse_rpc(body)
                        except SqlError as failure:
                            self.send(error(str(failure)) + done(DONEPROC, DONE_ERROR))
                            continue
                        self.send(session.rpc(name, params))
                    elif kind == TRANSACTION_MANAGER:
                        self.send(session.transaction_request(body))
                    else:
                        self.send(error('The stand-in does not take packets of type %d.' % kind) + done(DONE, DONE_ERROR))
        except (ConnectionError, OSError):
            pass
        finally:
            session.db.close()


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == '__main__':
    server = Server(('127.0.0.1', int(sys.argv[1])), Handler)
    server.database = sys.argv[2]
    server.serve_forever()
