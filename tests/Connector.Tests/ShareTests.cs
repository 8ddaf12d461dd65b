/*
 * Walks one file through sharing between two freshly logged-in users, repeating the calls the
 * window classes make (named in the inline comments). The owner encrypts and uploads a file,
 * encrypts its key with the recipient's RSA public key, and records the share with a date
 * restriction. The recipient then counts, reads, decrypts and accepts it and copies the FTP file.
 * Last, the owner lists and removes the share. The steps must keep this order because each one
 * reads what the step before it wrote on the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ConnectCsharpToMysql;
using Xunit;

namespace Connector.Tests
{
    public class ShareTests
    {
        [Fact]
        public void SharedKeyReachesRecipientAndOwnerRemovesIt()
        {
            using (var owner = Session.LoginNewUser())
            using (var recipient = Session.LoginNewUser())
            {
                var file = Path.Combine(Session.NewFolder(), "shared.txt");
                File.WriteAllText(file, "for you");
                // The archive is placed in the data folder, and the encrypted result is expected
                // at the same name with .onef added, which is the file uploaded next.
                var zip = Path.Combine(SQLiteConnect.GetDestFolder(), Guid.NewGuid().ToString("N") + ".zip");
                var encrypted = zip + ".onef";
                owner.Controller.EncryptFiles(new List<string> { file }, zip);
                Assert.True(owner.Controller.Upload(new List<string> { encrypted }));

                // MainWindowControl.ShareSelectedFiles and ShareSelectedFileKeys
                var user = owner.DbConnect.SelectUsers(owner.User.CustomerId, owner.User.Password).Single(u => u.Login == recipient.User.UserName);
                // The owner's local database row for the file, found by path and SHA-1 hash,
                // supplies the key, path and CRC stored with the share.
                var entry = owner.Controller.Sqlite.SelectExactFile(encrypted, SQLiteConnect.GetSHA1Hash(encrypted)).Single();
                string code = null, shownCode = null;
                // code and shownCode start as null. The returned key text is what the recipient
                // must get back after decrypting.
                var key = owner.Controller.GetDecryptedKey(ref code, ref shownCode, encrypted, out _);
                var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(user.PublicKey);
                // Passing false selects PKCS#1 v1.5 padding instead of OAEP, and the recipient's
                // Decrypt call must pass the same false or decryption fails.
                var sharedKey = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(key), false));
                // DateTime.Today has no time part, so the date read back from the restriction row
                // can be compared for exact equality.
                var date = DateTime.Today.AddDays(3);
                owner.DbConnect.CreateSharedKeyFull(owner.User.CustomerId, sharedKey, entry.Key, entry.Path, entry.Crc, user.Id,
                    Path.GetFileName(encrypted), ">=", date, owner.User.Password);

                // ProtectionController.DownloadSharedWithMe
                var me = recipient.User;
                // The count is 1 while the share is pending and drops to 0 once
                // SetKeySharingComplete marks it done.
                Assert.Equal(1, recipient.DbConnect.GetSharedKeysCount(me.CustomerId, me.Password));
                var shared = Assert.Single(recipient.DbConnect.GetSharedWithMe(me.CustomerId, me.Password));
                Assert.Equal(owner.User.UserName, shared.OwnerLogin);
                var rsaClient = new RSACryptoServiceProvider();
                // The private key is imported as a CSP blob, matching ExportCspBlob(true) in
                // TestView.GenerateSecurityKeys.
                rsaClient.ImportCspBlob(recipient.Controller.GetPrivateKey(true));
                Assert.Equal(key, Encoding.UTF8.GetString(rsaClient.Decrypt(Convert.FromBase64String(shared.Pass), false)));
                // Exactly one restriction row must exist for the share, holding the operator and
                // date given by the owner.
                var restriction = recipient.DbConnect.getSharingRestrictions(shared.SharedRecordId, me.Password).Rows.Cast<System.Data.DataRow>().Single();
                Assert.Equal(">=", restriction["sharingOption"]);
                Assert.Equal(date, Convert.ToDateTime(restriction["dateValue"]));
                // Copies the owner's stored file into the recipient's FTP storage under the same
                // name, which then appears in the recipient's FtpFiles.
                recipient.DbConnect.CopyFtpFiles(shared.SharedRecordId, shared.OwnerId, shared.FtpFileName, me.CustomerId, me.Password);
                Assert.Contains(recipient.Controller.FtpFiles, f => f.Name == shared.FtpFileName);
                recipient.DbConnect.SetKeySharingComplete(shared.SharedRecordId, me.CustomerId, me.Password);
                Assert.Equal(0, recipient.DbConnect.GetSharedKeysCount(me.CustomerId, me.Password));

                // SharedByMeWindow
                var byMe = Assert.Single(owner.DbConnect.GetUserSharedKey(owner.User.CustomerId, owner.User.Password));
                // The share keeps the full local path of the encrypted file, taken from the
                // owner's database row.
                Assert.Equal(encrypted, byMe.Path);
                owner.DbConnect.RemoveSharedItem(byMe.Id, owner.User.CustomerId, owner.User.Password);
                Assert.Empty(owner.DbConnect.GetUserSharedKey(owner.User.CustomerId, owner.User.Password));
            }
        }
    }
}
