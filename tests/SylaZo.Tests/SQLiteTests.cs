/*
 * Runs Class_SQLite's profile and history calls against databases in a temporary folder and checks
 * their rows, some through Class_SQLite's own read calls and some through direct SQL. xUnit builds
 * a new instance for each test, so the constructor gives every test its own empty folder paths.
 * Dispose clears the SQLite connection pool before deleting the folder, because pooled connections
 * can still hold the database files open. Test parallelization is turned off for the whole
 * assembly because the database paths, and the service URL used by the service tests, are shared
 * static fields of Class_DataCenter.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using SylaZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SylaZo.Tests
{
    /// <summary>
    /// The account and history jobs as the pages run them, through Class_SQLite on databases in a
    /// temporary folder.
    /// </summary>
    public class SQLiteTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form is 32 hex digits with no dashes, so each test instance gets a
        /// folder of its own.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "SylaZo.Tests." + Guid.NewGuid().ToString("N"));

        public SQLiteTests()
        {
            // Only the paths are set here and nothing is created on disk, so the Check calls
            // report false until a Create call runs.
            Class_DataCenter.HistoryDB = Path.Combine(Folder, "HistoryDB.db");
            Class_DataCenter.ProfileDB = Path.Combine(Folder, "ProfileDB.db");
        }

        public void Dispose()
        {
            // Pooled connections can keep the database files open, which would stop the folder
            // from being deleted.
            SQLiteConnection.ClearAllPools();
            // A test that never created a database may leave no folder to delete.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Opens its own connection, separate from Class_SQLite's, runs one scalar query and
        /// converts the result to long; the tests use it for COUNT(*) checks.
        /// </summary>
        private static long Count(string Database, string Sql)
        {
            using (var cnn = new SQLiteConnection("Data source=" + Database))
            {
                cnn.Open();
                var cmd = cnn.CreateCommand();
                cmd.CommandText = Sql;
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        // The INSERT that UC_FileTransfer_Profile.Button_Apply_Click builds for a new account.
        internal static string ProfileInsert(string ID, string PW, int PermissionIndex)
        {
            // Each single quote is doubled so that names like o'neil stay inside their SQL
            // literals. PermissionIndex is zero-based and is stored plus one, so index 0 gives
            // Permission 1.
            return string.Format("INSERT INTO Profile('Username','Password','Permission','Enable') VALUES ('{0}','{1}','{2}','1');",
                ID.Replace("'", "''"), PW.Replace("'", "''"), PermissionIndex + 1);
        }

        [Fact]
        public async Task ProfileDatabase_KeepsItsAccountsOnceCreated()
        {
            // The database file does not exist yet, so the check fails before it is created.
            Assert.False(await Class_SQLite.CheckSQlite_ProfileDB());
            Assert.True(await Class_SQLite.CreateSQlite_ProfileDB());
            Assert.True(await Class_SQLite.ExecuteSQliteData_ProfileDB(ProfileInsert("anna", "secret12", 0)));

            // Button_Setting_Click recreates the database only when this check fails.
            Assert.True(await Class_SQLite.CheckSQlite_ProfileDB());
            // Only the one account added above is expected to read back.
            Assert.Single(await Class_SQLite.ReadSQliteData_ProfileDB());
        }

        [Fact]
        public async Task Account_AddedEditedAndSwitched_ReadsBackItsNewValues()
        {
            await Class_SQLite.CreateSQlite_ProfileDB();
            await Class_SQLite.ExecuteSQliteData_ProfileDB(ProfileInsert("o'neil", "first-pw", 0));

            // The edit's UPDATE for an account whose switch shows "Enable".
            await Class_SQLite.ExecuteSQliteData_ProfileDB(string.Format("UPDATE Profile SET Password='{0}', Permission={1}, Enable=1 WHERE Username='{2}';",
                "new'pw".Replace("'", "''"), 2 + 1, "o'neil".Replace("'", "''")));
            // UC_FileTransfer_Profile_Item.Button_Switch_Click on an enabled account.
            await Class_SQLite.ExecuteSQliteData_ProfileDB(string.Format("UPDATE Profile SET Enable=0 WHERE Username='{0}';", "o'neil".Replace("'", "''")));

            // The values read back without their doubled quotes: Permission is 2 + 1 = 3, and the
            // switch left Enable at 0.
            List<Class_DataCenter.ProfileData> Accounts = await Class_SQLite.ReadSQliteData_ProfileDB();
            Class_DataCenter.ProfileData Account = Assert.Single(Accounts);
            Assert.Equal("o'neil", Account.Username);
            Assert.Equal("new'pw", Account.Password);
            Assert.Equal(3, Account.Permission);
            Assert.Equal(0, Account.Enable);
        }

        [Fact]
        public async Task DeleteProfile_RemovesEveryRowOfThatNameOnly()
        {
            await Class_SQLite.CreateSQlite_ProfileDB();
            await Class_SQLite.ExecuteSQliteData_ProfileDB(ProfileInsert("bob", "password1", 0));
            await Class_SQLite.ExecuteSQliteData_ProfileDB(ProfileInsert("bob", "password2", 1));
            await Class_SQLite.ExecuteSQliteData_ProfileDB(ProfileInsert("carol", "password3", 2));

            // Both "bob" rows are removed, whatever their passwords or permissions, while "carol"
            // stays.
            Assert.True(await Class_SQLite.DeleteSQliteData_ProfileDB("bob"));

            Assert.Equal("carol", Assert.Single(await Class_SQLite.ReadSQliteData_ProfileDB()).Username);
        }

        [Fact]
        public async Task TransferRow_IsReadBackWithItsValuesAndDate()
        {
            Assert.False(await Class_SQLite.CheckSQlite_HistoryDB());
            await Class_SQLite.CreateSQlite_HistoryDB();
            Assert.True(await Class_SQLite.CheckSQlite_HistoryDB());

            // The apostrophe in the server name is expected to be stored and read back as it was
            // given.
            Assert.True(await Class_SQLite.InsertSQliteData_HistoryDB("REMOTE'PC", "report.txt", "Download Failed"));

            Class_DataCenter.HistoryData Row = Assert.Single(await Class_SQLite.ReadSQliteData_HistoryDB());
            Assert.Equal("REMOTE'PC", Row.Server);
            Assert.Equal("report.txt", Row.FileInfo);
            Assert.Equal("Download Failed", Row.Status);
            // Datetime reads back as a date only, in yyyy/MM/dd form, with no time part.
            Assert.Matches(@"^\d{4}/\d{2}/\d{2}$", Row.Datetime);
        }

        [Fact]
        public async Task History_ReadsNewestFirst_AndDeletesOneID()
        {
            await Class_SQLite.CreateSQlite_HistoryDB();
            // The rows are inserted out of date order. The expected read order (new, mid, old)
            // then shows a sort by DateTime, newest first; a sort by ID, newest first, would give
            // mid, new, old instead.
            await Class_SQLite.ExecuteSQliteData_HistoryDB("INSERT INTO History (Server, FileInfo, DateTime, Status) VALUES " +
                "('PC', 'old.txt', '2026-01-01 08:00:00', 'Upload Completed'), " +
                "('PC', 'new.txt', '2026-03-01 08:00:00', 'Upload Completed'), " +
                "('PC', 'mid.txt', '2026-02-01 08:00:00', 'Upload Failed');");

            List<Class_DataCenter.HistoryData> Rows = await Class_SQLite.ReadSQliteData_HistoryDB();
            Assert.Equal(new[] { "new.txt", "mid.txt", "old.txt" }, Rows.ConvertAll(r => r.FileInfo));
            // The stored "2026-03-01 08:00:00" reads back as "2026/03/01".
            Assert.Equal("2026/03/01", Rows[0].Datetime);

            // Rows[1] is mid.txt, so only that row's ID is deleted.
            Assert.True(await Class_SQLite.DeleteSQliteData_HistoryDB(Rows[1].ID));

            Assert.Equal(new[] { "new.txt", "old.txt" }, (await Class_SQLite.ReadSQliteData_HistoryDB()).ConvertAll(r => r.FileInfo));
        }

        [Fact]
        public async Task Compact_KeepsTheNewest1001Rows_ReportsTheTrim_AndLeavesASmallerTableAlone()
        {
            await Class_SQLite.CreateSQlite_HistoryDB();
            // The recursive CTE makes rows f1 to f{0}. Row i is dated i minutes after 2026-01-01,
            // so a higher i is a newer row.
            string Fill = "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < {0}) " +
                          "INSERT INTO History (Server, FileInfo, DateTime, Status) " +
                          "SELECT 'PC', 'f' || i, datetime('2026-01-01', '+' || i || ' minutes'), 'Upload Completed' FROM n;";

            await Class_SQLite.ExecuteSQliteData_HistoryDB(string.Format(Fill, 1000));
            // With 1000 rows the table is not above the limit, so the call reports false and keeps
            // every row.
            Assert.False(await Class_SQLite.CompactSQliteData_HistoryDB());
            Assert.Equal(1000, Count(Class_DataCenter.HistoryDB, "SELECT COUNT(*) FROM History"));

            await Class_SQLite.CreateSQlite_HistoryDB();
            await Class_SQLite.ExecuteSQliteData_HistoryDB(string.Format(Fill, 1500));
            // A true result reports that rows were trimmed.
            Assert.True(await Class_SQLite.CompactSQliteData_HistoryDB());
            Assert.Equal(1001, Count(Class_DataCenter.HistoryDB, "SELECT COUNT(*) FROM History"));
            // In this 1500-row fill, f500 to f1500 are the newest 1001 rows. The trim is therefore
            // expected to drop f499 and everything older, while f500 is the oldest row kept.
            Assert.Equal(0, Count(Class_DataCenter.HistoryDB, "SELECT COUNT(*) FROM History WHERE FileInfo = 'f499'"));
            Assert.Equal(1, Count(Class_DataCenter.HistoryDB, "SELECT COUNT(*) FROM History WHERE FileInfo = 'f500'"));
        }
    }
}
