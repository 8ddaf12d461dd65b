-- The key server: users, keys, shares and messages of database keydata_db, reached through the stored
-- procedures that DBConnect calls, and the FTP server's accounts and copy queue (database ftpserver).
-- Load it as root: mysql < database/keydata_db.sql
-- Passwords are the MD5 hex that DBConnect sends. A procedure given the caller's password hash acts
-- only when it matches that user's stored hash.

CREATE DATABASE IF NOT EXISTS ftpserver;
USE ftpserver;

-- The FTP server's accounts: the user name and the password hash that the program logs in with.
CREATE TABLE IF NOT EXISTS ftp_auth (
    userName VARCHAR(255) NOT NULL PRIMARY KEY,
    password CHAR(32) NOT NULL
);

-- Copies of a shared file from the owner's FTP folder into the recipient's; id is the share's id.
CREATE TABLE IF NOT EXISTS copy_queue (
    id INT NOT NULL PRIMARY KEY,
    fromUser VARCHAR(255) NOT NULL,
    toUser VARCHAR(255) NOT NULL,
    fileName VARCHAR(255) NOT NULL,
    done TINYINT(1) NOT NULL DEFAULT 0
);

CREATE DATABASE IF NOT EXISTS keydata_db;
USE keydata_db;

CREATE TABLE IF NOT EXISTS customer (
    Customer_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    login VARCHAR(255) NOT NULL UNIQUE,
    password CHAR(32) NOT NULL,
    email VARCHAR(255) NOT NULL UNIQUE,
    name VARCHAR(255),
    hint VARCHAR(200),
    cust_type CHAR(1) NOT NULL DEFAULT 'f',
    companyId INT,
    changePassword TINYINT(1) NOT NULL DEFAULT 0,
    localKeyStore CHAR(1) NOT NULL DEFAULT 'Y',
    phrase VARCHAR(255),
    autoHash VARCHAR(64),
    publicKey TEXT,
    privateKey TEXT,
    FtpAllocatedSpace INT,
    FtpMaxUpload INT,
    FtpMaxDownload INT
);

-- A file's key: key_date is the date from which it may be decrypted; localKeyPart is what the
-- program keeps in its local database and must show to have the key back.
CREATE TABLE IF NOT EXISTS keydata (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    customerId INT NOT NULL,
    key_val TEXT NOT NULL,
    key_date DATE NOT NULL,
    access_date DATE NOT NULL,
    localKeyPart CHAR(32) NOT NULL
);

-- A key shared by ownerId with newOwnerId: password is the key encrypted with the recipient's
-- public key; keyId is the owner's key id.
CREATE TABLE IF NOT EXISTS sharedkey (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ownerId INT NOT NULL,
    newOwnerId INT NOT NULL,
    password TEXT NOT NULL,
    keyId INT NOT NULL,
    path TEXT,
    crc VARCHAR(64),
    ftpFileName VARCHAR(255),
    complete TINYINT(1) NOT NULL DEFAULT 0
);

-- sharingOption '>=': the recipient may decrypt from dateValue on, '<=': until dateValue.
CREATE TABLE IF NOT EXISTS sharingrestriction (
    sharedKeyId INT NOT NULL,
    sharingOption VARCHAR(2) NOT NULL,
    dateValue DATETIME NOT NULL
);

-- Messages from the operator, and their links to the users who are to read them.
CREATE TABLE IF NOT EXISTS message (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    message TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS message_to_user (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    messageId INT NOT NULL,
    userId INT NOT NULL,
    isRead TINYINT(1) NOT NULL DEFAULT 0
);

DELIMITER //

-- Fails unless pass is the stored hash of user uid.
CREATE OR REPLACE PROCEDURE checkPassword(uid INT, pass CHAR(32))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM customer WHERE Customer_ID = uid AND password = pass) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Wrong user or password';
    END IF;
END//

-- Register

CREATE OR REPLACE PROCEDURE createUser($userName VARCHAR(255), $userPass CHAR(32), $email VARCHAR(255), $realname VARCHAR(255))
BEGIN
    DECLARE newId INT;
    INSERT INTO customer (login, password, email, name) VALUES ($userName, $userPass, $email, $realname);
    SET newId = LAST_INSERT_ID();
    INSERT INTO ftpserver.ftp_auth (userName, password) VALUES ($userName, $userPass);
    SELECT newId;
END//

-- Sizes in MB: $p1 the storage, $p2 the largest upload, $p3 the largest download. The admin is the
-- user or an administrator.
CREATE OR REPLACE PROCEDURE setFtpLimits($p1 INT, $p2 INT, $p3 INT, $userId INT, $adminId INT, $adminPass CHAR(32))
BEGIN
    CALL checkPassword($adminId, $adminPass);
    IF $userId = $adminId OR (SELECT cust_type FROM customer WHERE Customer_ID = $adminId) = 'a' THEN
        UPDATE customer SET FtpAllocatedSpace = $p1, FtpMaxUpload = $p2, FtpMaxDownload = $p3 WHERE Customer_ID = $userId;
    END IF;
END//

CREATE OR REPLACE PROCEDURE isUserNameExists($username VARCHAR(255))
BEGIN
    SELECT EXISTS (SELECT 1 FROM customer WHERE login = $username);
END//

CREATE OR REPLACE PROCEDURE isEmailExists($email VARCHAR(255))
BEGIN
    SELECT EXISTS (SELECT 1 FROM customer WHERE email = $email);
END//

-- Login

-- The user's row when the hash matches; the hint alone when it doesn't; no row for an unknown name.
CREATE OR REPLACE PROCEDURE getUserData(userName VARCHAR(255), userPassword CHAR(32))
BEGIN
    IF EXISTS (SELECT 1 FROM customer WHERE login = userName AND password = userPassword) THEN
        SELECT Customer_ID, cust_type, companyId, name, email, changePassword, localKeyStore
        FROM customer WHERE login = userName;
    ELSE
        SELECT hint FROM customer WHERE login = userName;
    END IF;
END//

CREATE OR REPLACE PROCEDURE getPhrase($userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT phrase FROM customer WHERE Customer_ID = $userId;
END//

CREATE OR REPLACE PROCEDURE getAutoHash($userName VARCHAR(255), $userPass CHAR(32))
BEGIN
    SELECT autoHash FROM customer WHERE login = $userName AND password = $userPass;
END//

CREATE OR REPLACE PROCEDURE getPrivateKey($userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT privateKey FROM customer WHERE Customer_ID = $userId;
END//

CREATE OR REPLACE PROCEDURE getUserFtpLimits($userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT FtpAllocatedSpace, FtpMaxUpload, FtpMaxDownload FROM customer WHERE Customer_ID = $userId;
END//

-- First login

CREATE OR REPLACE PROCEDURE setPhrase($userId INT, $phrase VARCHAR(255), userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, userPass);
    UPDATE customer SET phrase = $phrase WHERE Customer_ID = $userId;
END//

CREATE OR REPLACE PROCEDURE setKeys($publicKey TEXT, $privateKey TEXT, $userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    UPDATE customer SET publicKey = $publicKey, privateKey = $privateKey WHERE Customer_ID = $userId;
END//

CREATE OR REPLACE PROCEDURE setAutoHash($userName VARCHAR(255), $userPass CHAR(32), $autoHash VARCHAR(64))
BEGIN
    UPDATE customer SET autoHash = $autoHash WHERE login = $userName AND password = $userPass;
END//

-- Encrypt and decrypt

-- Keeps the key and gives back its id and the local key part.
CREATE OR REPLACE PROCEDURE insertKey($customerID INT, $keyval TEXT, $keydate DATE, $accdate DATE, $userPass CHAR(32))
BEGIN
    DECLARE localPart CHAR(32) DEFAULT MD5(CONCAT(UUID(), RAND()));
    CALL checkPassword($customerID, $userPass);
    INSERT INTO keydata (customerId, key_val, key_date, access_date, localKeyPart)
    VALUES ($customerID, $keyval, $keydate, $accdate, localPart);
    SELECT LAST_INSERT_ID() AS id, localPart;
END//

-- One row: the key for its owner with the matching local key part, otherwise NULL.
CREATE OR REPLACE PROCEDURE getDecryptKey($userId INT, $userPass CHAR(32), $fileKeyId INT, $localKeyPart CHAR(32))
BEGIN
    SELECT (SELECT k.key_val FROM keydata k JOIN customer c ON c.Customer_ID = k.customerId
            WHERE k.id = $fileKeyId AND k.customerId = $userId AND c.password = $userPass
              AND k.localKeyPart = $localKeyPart) AS key_val;
END//

CREATE OR REPLACE PROCEDURE getKeyData($userId INT, $keyId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT key_date, key_val FROM keydata WHERE id = $keyId AND customerId = $userId;
END//

CREATE OR REPLACE PROCEDURE removeKey($userId INT, $userPass CHAR(32), $keyId INT)
BEGIN
    CALL checkPassword($userId, $userPass);
    DELETE FROM keydata WHERE id = $keyId AND customerId = $userId;
END//

-- Change password, of the FTP account too

CREATE OR REPLACE PROCEDURE changePassword($userId INT, $userPass CHAR(32), $newUserPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    UPDATE customer SET password = $newUserPass, changePassword = 0 WHERE Customer_ID = $userId;
    UPDATE ftpserver.ftp_auth f JOIN customer c ON c.login = f.userName
    SET f.password = $newUserPass WHERE c.Customer_ID = $userId;
END//

-- Messages

CREATE OR REPLACE PROCEDURE getNewMessages($userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT mu.id, m.message, m.id AS msgId FROM message_to_user mu JOIN message m ON m.id = mu.messageId
    WHERE mu.userId = $userId AND mu.isRead = 0;
END//

CREATE OR REPLACE PROCEDURE setMessageRead($userId INT, $userPass CHAR(32), $m2uId INT)
BEGIN
    CALL checkPassword($userId, $userPass);
    UPDATE message_to_user SET isRead = 1 WHERE id = $m2uId AND userId = $userId;
END//

-- Share

CREATE OR REPLACE PROCEDURE getUsersToShare($userId INT, $userPass CHAR(32))
BEGIN
    CALL getSearchUsers('', $userId, $userPass);
END//

-- The other users who have a public key, whose name or login holds $pattern.
CREATE OR REPLACE PROCEDURE getSearchUsers($pattern VARCHAR(255), $userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT Customer_ID AS customerId, name AS userName, publicKey, login FROM customer
    WHERE Customer_ID <> $userId AND publicKey IS NOT NULL
      AND (name LIKE CONCAT('%', $pattern, '%') OR login LIKE CONCAT('%', $pattern, '%'));
END//

CREATE OR REPLACE PROCEDURE createSharedKeyFull($ownerId INT, $password TEXT, $key INT, $path TEXT, $crc VARCHAR(64),
    $newOwnerId INT, $ftpFileName VARCHAR(255), $userPass CHAR(32))
BEGIN
    CALL checkPassword($ownerId, $userPass);
    INSERT INTO sharedkey (ownerId, newOwnerId, password, keyId, path, crc, ftpFileName)
    VALUES ($ownerId, $newOwnerId, $password, $key, $path, $crc, $ftpFileName);
    SELECT LAST_INSERT_ID();
END//

CREATE OR REPLACE PROCEDURE createRestrictionOption($keyId INT, $sharingOption VARCHAR(2), $dateValue DATETIME, $userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    INSERT INTO sharingrestriction (sharedKeyId, sharingOption, dateValue)
    SELECT id, $sharingOption, $dateValue FROM sharedkey WHERE id = $keyId AND ownerId = $userId;
END//

-- Shared with me

CREATE OR REPLACE PROCEDURE getSharedKeysCount($userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    SELECT COUNT(*) FROM sharedkey WHERE newOwnerId = $userId AND complete = 0;
END//

CREATE OR REPLACE PROCEDURE getSharedWithMe($newOwnerId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($newOwnerId, $userPass);
    SELECT o.name AS OwnerName, s.id, s.password, s.keyId, s.path, s.crc, s.newOwnerId, s.ftpFileName, s.ownerId,
           o.login AS OwnerLogin
    FROM sharedkey s JOIN customer o ON o.Customer_ID = s.ownerId
    WHERE s.newOwnerId = $newOwnerId AND s.complete = 0;
END//

-- $keyId is the share's id; the hash is the owner's or the recipient's.
CREATE OR REPLACE PROCEDURE getSharingRestrictions($keyId INT, $userPass CHAR(32))
BEGIN
    SELECT r.sharingOption, r.dateValue FROM sharingrestriction r JOIN sharedkey s ON s.id = r.sharedKeyId
    WHERE s.id = $keyId
      AND EXISTS (SELECT 1 FROM customer c WHERE c.Customer_ID IN (s.ownerId, s.newOwnerId) AND c.password = $userPass);
END//

-- Queues the copy of the shared file into the recipient's FTP folder; 1 when queued.
CREATE OR REPLACE PROCEDURE copyFtpFiles($id INT, $ownerId INT, $fileName VARCHAR(255), $newOwnerId INT, $newOwnerPass CHAR(32))
BEGIN
    CALL checkPassword($newOwnerId, $newOwnerPass);
    DELETE FROM ftpserver.copy_queue WHERE id = $id;
    INSERT INTO ftpserver.copy_queue (id, fromUser, toUser, fileName)
    SELECT s.id, o.login, n.login, s.ftpFileName
    FROM sharedkey s JOIN customer o ON o.Customer_ID = s.ownerId JOIN customer n ON n.Customer_ID = s.newOwnerId
    WHERE s.id = $id AND s.ownerId = $ownerId AND s.newOwnerId = $newOwnerId AND s.ftpFileName = $fileName;
    SELECT ROW_COUNT();
END//

-- 1 once the FTP server has copied the file.
CREATE OR REPLACE PROCEDURE isFtpFileCopied($id INT, $newOwnerId INT, $newOwnerPass CHAR(32))
BEGIN
    CALL checkPassword($newOwnerId, $newOwnerPass);
    SELECT q.done FROM ftpserver.copy_queue q JOIN customer n ON n.login = q.toUser
    WHERE q.id = $id AND n.Customer_ID = $newOwnerId;
END//

CREATE OR REPLACE PROCEDURE setKeySharingComplete($id INT, $newOwnerId INT, $newOwnerPass CHAR(32))
BEGIN
    CALL checkPassword($newOwnerId, $newOwnerPass);
    UPDATE sharedkey SET complete = 1 WHERE id = $id AND newOwnerId = $newOwnerId;
END//

-- Shared by me

CREATE OR REPLACE PROCEDURE getUserSharedKeys($ownerId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($ownerId, $userPass);
    SELECT s.id, n.name, s.ownerId, s.path FROM sharedkey s JOIN customer n ON n.Customer_ID = s.newOwnerId
    WHERE s.ownerId = $ownerId;
END//

CREATE OR REPLACE PROCEDURE removeSharedItem(keyValue INT, $userId INT, $userPass CHAR(32))
BEGIN
    CALL checkPassword($userId, $userPass);
    DELETE r FROM sharingrestriction r JOIN sharedkey s ON s.id = r.sharedKeyId WHERE s.id = keyValue AND s.ownerId = $userId;
    DELETE FROM sharedkey WHERE id = keyValue AND ownerId = $userId;
END//

DELIMITER ;
