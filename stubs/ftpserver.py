#!/usr/bin/python3
"""Stand-in for the program's FTP storage server, which can't be had.

It listens on the address of Connector's FtpServer setting, lets in the key server's users
(ftpserver.ftp_auth: the user name and the MD5 password hash that the program logs in with), gives
each user a folder of their own under ROOT, made at first login, with list, retrieve, store and
delete, and works off ftpserver.copy_queue: copies a shared file from the owner's folder into the
recipient's and marks it done. It reaches the key server with the address and account of
Connector's settings.

Usage: /usr/bin/python3 stubs/ftpserver.py ROOT [path/to/Connector.exe.config]
Needs Debian's python3-pyftpdlib and python3-pymysql.
"""
import os
import shutil
import sys
import threading
import time
import xml.etree.ElementTree as ElementTree

import pymysql
from pyftpdlib.authorizers import AuthenticationFailed
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
CONFIG = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "..", "Connector", "App.config")
SETTINGS = {s.get("name"): s.findtext("value") for s in ElementTree.parse(CONFIG).iter("setting")}
ROOT = os.path.abspath(sys.argv[1])
PERMISSIONS = "elrdw"  # change folder, list, retrieve, delete, store


def address(setting):
    host, port = SETTINGS[setting].rsplit(":", 1)
    return host, int(port)


def connect():
    host, port = address("SqlServer")
    return pymysql.connect(host=host, port=port, user=SETTINGS["KeyServerUser"],
                           password=SETTINGS["KeyServerPassword"], database="ftpserver", autocommit=True)


class Authorizer:
    """The accounts of ftpserver.ftp_auth, each in its own folder."""

    def validate_authentication(self, username, password, handler):
        with connect() as db, db.cursor() as cursor:
            cursor.execute("SELECT 1 FROM ftp_auth WHERE userName = %s AND password = %s", (username, password))
            if cursor.fetchone() is None:
                raise AuthenticationFailed("Authentication failed.")
        os.makedirs(self.get_home_dir(username), exist_ok=True)

    def get_home_dir(self, username):
        return os.path.join(ROOT, username)

    def has_user(self, username):
        return True

    def has_perm(self, username, perm, path=None):
        return perm in PERMISSIONS

    def get_perms(self, username):
        return PERMISSIONS

    def get_msg_login(self, username):
        return "Welcome."

    def get_msg_quit(self, username):
        return "Goodbye."

    def impersonate_user(self, username, password):
        pass

    def terminate_impersonation(self, username):
        pass


def work_off_copy_queue():
    while True:
        try:
            with connect() as db, db.cursor() as cursor:
                cursor.execute("SELECT id, fromUser, toUser, fileName FROM copy_queue WHERE done = 0")
                for share, owner, recipient, name in cursor.fetchall():
                    name = os.path.basename(name)
                    os.makedirs(os.path.join(ROOT, recipient), exist_ok=True)
                    shutil.copyfile(os.path.join(ROOT, owner, name), os.path.join(ROOT, recipient, name))
                    cursor.execute("UPDATE copy_queue SET done = 1 WHERE id = %s", (share,))
        except (OSError, pymysql.MySQLError) as error:
            print("copy queue:", error, flush=True)
        time.sleep(0.5)


def main():
    os.makedirs(ROOT, exist_ok=True)
    threading.Thread(target=work_off_copy_queue, daemon=True).start()
    handler = FTPHandler
    handler.authorizer = Authorizer()
    FTPServer(address("FtpServer"), handler).serve_forever()


if __name__ == "__main__":
    main()
