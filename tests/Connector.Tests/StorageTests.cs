/*
 * Exercises FTP storage and the local database backup through ProtectionController, each test with
 * a freshly logged-in user. It covers uploading, listing, downloading and deleting a file, and
 * refusing a file over the upload limit. It also covers backing up, restoring and removing the
 * local SQLite database, and taking a deleted local database from its backup at the next login.
 * Results are checked through Controller.FtpFiles, files on disk, and the errors TestView
 * recorded.
 */
using System.Collections.Generic;
using ConnectCsharpToMysql;
using System.IO;
using System.Linq;
using Xunit;

namespace Connector.Tests
{
    public class StorageTests
    {
        [Fact]
        public void UploadListDownloadDelete()
        {
            using (var session = Session.LoginNewUser())
            {
                var file = Path.Combine(Session.NewFolder(), "data.onef");
                // The bytes 0 to 255 repeat across all 200000 bytes, so the byte-for-byte
                // comparison after download catches a shifted or reordered block that all-zero
                // content would hide.
                File.WriteAllBytes(file, Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());

                Assert.True(session.Controller.Upload(new List<string> { file }));
                // The size listed on the server must equal the local length of 200000 bytes.
                Assert.Equal(200000, session.Controller.FtpFiles.Single(f => f.Name == "data.onef").Size);

                var target = Session.NewFolder();
                session.Controller.Download(new List<string> { "data.onef" }, target);
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(target, "data.onef")));

                Assert.True(session.Controller.DeleteFtpFiles(new List<string> { "data.onef" }));
                Assert.Empty(session.Controller.FtpFiles);
                Assert.Empty(session.View.Errors);
            }
        }

        [Fact]
        public void FileOverUploadLimit_IsRefused()
        {
            using (var session = Session.LoginNewUser())
            {
                var file = Path.Combine(Session.NewFolder(), "big.onef");
                // 11 × 1048576 = 11534336 bytes of zeros. The test expects this to exceed the
                // upload limit, and checks only that the single error contains "upload limit".
                File.WriteAllBytes(file, new byte[11 * 1048576]);

                Assert.False(session.Controller.Upload(new List<string> { file }));
                Assert.Contains("upload limit", Assert.Single(session.View.Errors));
                Assert.Empty(session.Controller.FtpFiles);
            }
        }

        [Fact]
        public void LocalDatabaseBackupRestoreAndRemoval()
        {
            using (var session = Session.LoginNewUser())
            {
                var sqlite = session.Controller.Sqlite;
                var id = session.User.CustomerId.ToString();
                sqlite.Insert(id, "part", 1, "/kept.onef", "crc", session.Controller.CurrentTime, session.Controller.CurrentTime);
                // The backup is expected on the server under the controller's LocalDatabaseName.
                session.Controller.Backup();
                Assert.Contains(session.Controller.FtpFiles, f => f.Name == session.Controller.LocalDatabaseName);

                // A second row added after the backup must disappear after Restore, which shows
                // the backup replaced the local contents instead of merging with them.
                sqlite.Insert(id, "part", 2, "/later.onef", "crc", session.Controller.CurrentTime, session.Controller.CurrentTime);
                Assert.True(session.Controller.Restore());
                Assert.Equal("/kept.onef", Assert.Single(sqlite.Select(session.User.CustomerId)).Path);

                // Removing the backup deletes that same name from the FTP listing.
                session.Controller.RemoveBackup();
                Assert.DoesNotContain(session.Controller.FtpFiles, f => f.Name == session.Controller.LocalDatabaseName);
                Assert.Empty(session.View.Errors);
            }
        }

        [Fact]
        public void MissingLocalDatabaseIsTakenFromTheBackupAtLogin()
        {
            string email;
            using (var session = Session.LoginNewUser())
            {
                email = session.User.UserName;
                session.Controller.Sqlite.Insert(session.User.CustomerId.ToString(), "part", 1, "/kept.onef", "crc", session.Controller.CurrentTime, session.Controller.CurrentTime);
                session.Controller.Backup();
            }
            // The local database file is named after the e-mail with .oned in the data folder.
            // Deleting it makes the next Login take the database from the backup.
            File.Delete(Path.Combine(SQLiteConnect.GetDestFolder(), email + ".oned"));
            using (var session = new Session())
            {
                Assert.True(session.Login(email, Session.Password));
                Assert.Equal("/kept.onef", Assert.Single(session.Controller.Sqlite.Select(session.User.CustomerId)).Path);
            }
        }
    }
}
