#!/usr/bin/env python3
"""Makes blank.oned beside this script from blank.oned.sql, encrypted with ProtectionController's
DefaultPassword by SQLite3 Multiple Ciphers, as System.Data.SQLite opens it under Mono.
Usage: make_blank_oned.py path/to/libsqlite3mc.so (the build copies it beside Connector.exe)"""
import ctypes
import os
import sys

here = os.path.dirname(os.path.abspath(__file__))
target = os.path.join(here, "blank.oned")
if os.path.exists(target):
    os.remove(target)
sqlite = ctypes.CDLL(sys.argv[1])
sqlite.sqlite3_errmsg.restype = ctypes.c_char_p
db = ctypes.c_void_p()
password = b"cat8rat"
with open(os.path.join(here, "blank.oned.sql"), "rb") as sql:
    schema = sql.read()
if (sqlite.sqlite3_open(target.encode(), ctypes.byref(db)) != 0
        or sqlite.sqlite3_key(db, password, len(password)) != 0
        or sqlite.sqlite3_exec(db, schema, None, None, None) != 0):
    sys.exit("blank.oned: " + sqlite.sqlite3_errmsg(db).decode())
sqlite.sqlite3_close(db)
