/*
 * Tests of the encryption path. Files are zipped and encrypted to a .onef file, whose key is
 * stored on the server and referenced by an entry in the local database. The file is then
 * decrypted by repeating the steps of MainWindowControl.applyDecryption. Other tests check that a
 * decryption date in the future blocks the key, and that a stored key is given back only with the
 * local part returned when it was inserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConnectCsharpToMysql;
using Utilities;
using Xunit;

namespace Connector.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptedFilesDecryptAsMainWindowControlDoes()
        {
            using (var session = Session.LoginNewUser())
            {
                var folder = Session.NewFolder();
                var files = new List<string> { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") };
                File.WriteAllText(files[0], "first file");
                File.WriteAllText(files[1], "second file");
                // A random name under GetDestFolder keeps runs from colliding. The encrypted file
                // is expected at this path with .onef added.
                var zip = Path.Combine(SQLiteConnect.GetDestFolder(), Guid.NewGuid().ToString("N") + ".zip");
                var encrypted = zip + ".onef";

                session.Controller.EncryptFiles(files, zip);

                Assert.True(File.Exists(encrypted));
                // After encryption only the .onef file should be left, not the plain zip.
                Assert.False(File.Exists(zip));
                var entry = Assert.Single(session.Controller.Sqlite.Select(session.User.CustomerId));
                Assert.Equal(encrypted, entry.Path);
                // The local entry keeps the server key id as text, so it is parsed to an int for
                // the server lookup.
                Assert.NotEmpty(session.DbConnect.GetKeyFromDB(session.User.CustomerId, int.Parse(entry.Key), out _, session.User.Password));

                // MainWindowControl.applyDecryption
                string code = null, shownCode = null;
                // The file has no restriction, so the key must come back with blocked false.
                var key = session.Controller.GetDecryptedKey(ref code, ref shownCode, encrypted, out var blocked);
                Assert.False(blocked);
                AESEncryption.DecryptFile(encrypted, zip, key);
                var keyId = session.Controller.Sqlite.GetKeyIdForFile(session.User.CustomerId.ToString(), encrypted);
                // The server key and the local entry are removed before unzipping, in the same
                // order as the decryption steps being repeated.
                session.DbConnect.RemoveKey(session.User.CustomerId, session.User.Password, keyId);
                session.Controller.Sqlite.Delete(entry);
                // The zip is unpacked into its own folder, which is why the outputs are read from
                // the zip's directory.
                FileOperations.UnzipFile(zip);

                var output = Path.GetDirectoryName(zip);
                Assert.Equal("first file", File.ReadAllText(Path.Combine(output, "a.txt")));
                Assert.Equal("second file", File.ReadAllText(Path.Combine(output, "b.txt")));
                Assert.Empty(session.Controller.Sqlite.Select(session.User.CustomerId));
                // Once RemoveKey has run, even the correct local part gives null.
                Assert.Null(session.DbConnect.GetDecryptKey(session.User.CustomerId, session.User.Password, keyId, entry.Pass));
            }
        }

        [Fact]
        public void FileWithDecryptionDateInFuture_IsNotDecryptedYet()
        {
            using (var session = Session.LoginNewUser())
            {
                var file = Path.Combine(Session.NewFolder(), "later.txt");
                File.WriteAllText(file, "not yet");
                var zip = Path.Combine(SQLiteConnect.GetDestFolder(), Guid.NewGuid().ToString("N") + ".zip");
                // A date two days after today is picked, so the file cannot be decrypted yet when
                // GetDecryptedKey is called.
                session.View.PickedDate = session.Controller.CurrentTime.Date.AddDays(2);

                session.Controller.EncryptFiles(new List<string> { file }, zip);

                string code = null, shownCode = null;
                session.Controller.GetDecryptedKey(ref code, ref shownCode, zip + ".onef", out var blocked);
                Assert.True(blocked);
            }
        }

        [Fact]
        public void KeyIsGivenOnlyWithItsLocalPart()
        {
            using (var session = Session.LoginNewUser())
            {
                var id = session.DbConnect.InsertKeyToDB(session.User.CustomerId, "the key", session.User.Password, out var localPart);
                Assert.Equal("the key", session.DbConnect.GetDecryptKey(session.User.CustomerId, session.User.Password, id, localPart));
                // The same id with a wrong local part gives null rather than throwing.
                Assert.Null(session.DbConnect.GetDecryptKey(session.User.CustomerId, session.User.Password, id, "another part"));
            }
        }
    }
}
