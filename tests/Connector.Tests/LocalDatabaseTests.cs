/*
 * Tests of the local database used through Controller.Sqlite. Deleting an entry also removes its
 * restrictions and leaves other entries alone. Inserts with key -1 are given keys counting
 * downward. The stored download answer reads back as null, true or false.
 */
using System;
using System.Linq;
using Xunit;

namespace Connector.Tests
{
    public class LocalDatabaseTests
    {
        [Fact]
        public void DeleteRemovesTheEntryAndItsRestrictions()
        {
            using (var session = Session.LoginNewUser())
            {
                var sqlite = session.Controller.Sqlite;
                var id = session.User.CustomerId.ToString();
                var time = session.Controller.CurrentTime;
                var kept = sqlite.Insert(id, "part", 7, "/kept.onef", "crc1", time, time);
                var rowId = sqlite.Insert(id, "part", 8, "/gone.onef", "crc2", time, time);
                // Each restriction is attached to the row id that Insert returned: "<=" today for
                // the kept file, ">=" tomorrow for the deleted one.
                sqlite.InsertRestriction(kept, "<=", time.Date);
                sqlite.InsertRestriction(rowId, ">=", time.Date.AddDays(1));

                var entry = sqlite.Select(session.User.CustomerId).Single(e => e.Path == "/gone.onef");
                Assert.Equal(">=", sqlite.GetRestrictions("/gone.onef").Rows[0]["Flags"]);
                // Delete must remove the entry's restriction rows as well as the entry, and leave
                // the other entry's restriction in place.
                sqlite.Delete(entry);

                Assert.Equal("/kept.onef", Assert.Single(sqlite.Select(session.User.CustomerId)).Path);
                Assert.Equal(0, sqlite.GetRestrictions("/gone.onef").Rows.Count);
                Assert.Equal(1, sqlite.GetRestrictions("/kept.onef").Rows.Count);
            }
        }

        [Fact]
        public void NegativeKeysAreHandedOutDownward()
        {
            using (var session = Session.LoginNewUser())
            {
                var sqlite = session.Controller.Sqlite;
                var id = session.User.CustomerId.ToString();
                var time = session.Controller.CurrentTime;
                // Both inserts pass -1. The second is expected to be stored as -2, while the
                // positive key 5 is kept as given.
                sqlite.Insert(id, "part", -1, "/first.onef", "crc", time, time);
                sqlite.Insert(id, "part", -1, "/second.onef", "crc", time, time);
                sqlite.Insert(id, "part", 5, "/third.onef", "crc", time, time);

                // The keys are text and sorted as strings, which here gives "-1", "-2", "5".
                Assert.Equal(new[] { "-1", "-2", "5" }, sqlite.Select(session.User.CustomerId).Select(e => e.Key).OrderBy(k => k));
            }
        }

        [Fact]
        public void StoredDownloadAnswerIsReadBack()
        {
            using (var session = Session.LoginNewUser())
            {
                var sqlite = session.Controller.Sqlite;
                var customerId = session.User.CustomerId;
                // Null means no answer has been stored yet, which is different from a stored
                // false.
                Assert.Null(sqlite.GetIsDownloadItem(customerId));
                sqlite.SetIsDownloadItem(customerId, true);
                Assert.True(sqlite.GetIsDownloadItem(customerId));
                sqlite.SetIsDownloadItem(customerId, false);
                Assert.False(sqlite.GetIsDownloadItem(customerId));
            }
        }
    }
}
