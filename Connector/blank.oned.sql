-- The empty local database that ProtectionController copies for a new user (blank.oned).
-- make_blank_oned.py makes blank.oned from it.
CREATE TABLE customer (id TEXT, pass TEXT, [key] INTEGER, path TEXT, crc TEXT, CreationDate DATETIME, DecryptionDate DATETIME);
CREATE TABLE FileRestrictions (FileID INTEGER, Flags TEXT, DateValue DATETIME);
CREATE TABLE LogMessages (id INTEGER, Message TEXT, Date DATETIME);
CREATE TABLE keys (customer_ID INTEGER, isDownloadItem BOOLEAN);
