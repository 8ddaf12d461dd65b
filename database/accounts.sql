-- Accounts on the key server, after keydata_db.sql: the program's (named in Connector.exe.config, and
-- used by the FTP stand-in) and the operator's, who fills the messages (the tests use it too).
CREATE USER IF NOT EXISTS 'connector'@'localhost' IDENTIFIED BY 'connector';
CREATE USER IF NOT EXISTS 'connector'@'127.0.0.1' IDENTIFIED BY 'connector';
GRANT EXECUTE ON keydata_db.* TO 'connector'@'localhost', 'connector'@'127.0.0.1';
GRANT SELECT, UPDATE ON ftpserver.* TO 'connector'@'localhost', 'connector'@'127.0.0.1';
CREATE USER IF NOT EXISTS 'operator'@'localhost' IDENTIFIED BY 'operator';
CREATE USER IF NOT EXISTS 'operator'@'127.0.0.1' IDENTIFIED BY 'operator';
GRANT SELECT, INSERT, UPDATE ON keydata_db.* TO 'operator'@'localhost', 'operator'@'127.0.0.1';
