/*
 * Reads and writes two SQLite database files, a transfer history and a user profile store, whose
 * paths come from Class_DataCenter.HistoryDB and Class_DataCenter.ProfileDB. Each method opens its
 * own connection inside a using block, runs one or two statements and closes it, so calls share
 * nothing but those paths and the files themselves. The expected order is a Check call to test
 * that the file exists and its table answers a select, a Create call to rebuild the file when it
 * does not, and then reads, inserts, deletes and compaction. Every method catches all exceptions
 * and reports failure only as false or an empty list, so a caller cannot tell a missing file from
 * a SQL error.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Management;
using Microsoft.Win32;
using System.Security;
using System.Security.Cryptography;

using System.ServiceProcess;
using System.Linq;
using System.Security.Principal;

namespace SylaZo
{
    /// <summary>
    /// Has no fields of its own, and every method builds its connection string from the database
    /// path again on each call.
    /// </summary>
    public static class Class_SQLite
    {
        //Check SQlite_History DataBase
        internal async static Task<bool> CheckSQlite_HistoryDB()
        {
            //Execute
            try
            {

                //Checking HistoryDB File
                if (File.Exists(Class_DataCenter.HistoryDB))
                {
                    //Checking Database table Active
                    var Active = false;
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        // The select names every column that CreateSQlite_HistoryDB creates, so a
                        // History table missing any of them, or no table at all, throws here and
                        // ends in the catch with false.
                        cmd.CommandText = "SELECT ID, Server, FileInfo, DateTime, Status FROM History";
                        // A count of -1 from running the select as a non-query is taken as proof
                        // that it ran; any other count leaves Active false.
                        if (await cmd.ExecuteNonQueryAsync() == -1) Active = true;
                    }
                    if (Active)
                        return true;
                }
            }
            catch
            {
            }

            return false;
        }

        //Create SQlite_History DataBase
        internal async static Task<bool> CreateSQlite_HistoryDB()
        {
            //Execute
            try
            {
                //Creating Directory
                if (!Directory.Exists(new DirectoryInfo(Class_DataCenter.HistoryDB).Parent.FullName))
                    Directory.CreateDirectory(new DirectoryInfo(Class_DataCenter.HistoryDB).Parent.FullName);

                //Reset DB
                if (File.Exists(Class_DataCenter.HistoryDB))
                    File.Delete(Class_DataCenter.HistoryDB);

                //Creating DB Table
                using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                {
                    // Any old file was deleted above, so opening the connection creates a new,
                    // empty database file in the directory made beforehand; every call therefore
                    // wipes the whole history.
                    cnn.Open();
                    var cmd = cnn.CreateCommand();
                    // DateTime defaults to CURRENT_TIMESTAMP, which SQLite stores in UTC as text
                    // with date and time, and ReadSQliteData_HistoryDB later parses it back.
                    cmd.CommandText = "CREATE TABLE History (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                                                           "Server TEXT NOT NULL, " +
                                                           "FileInfo TEXT NOT NULL, " +
                                                           "DateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, " +
                                                           "Status TEXT NOT NULL);";
                    await cmd.ExecuteNonQueryAsync();
                }

                return true;
            }
            catch
            {
            }

            // A locked file makes File.Delete throw, so the method returns false here with the old
            // database still in place.
            return false;
        }

        //Read SQlite_History DataBase from Database
        internal async static Task<List<Class_DataCenter.HistoryData>> ReadSQliteData_HistoryDB()
        {

            //Initialize
            var HistoryData = new List<Class_DataCenter.HistoryData>() { };

            //Execute
            try
            {

                //Checking HistoryDB File
                if (File.Exists(Class_DataCenter.HistoryDB))
                {
                    //Reading Database Table
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                    {
                        SQLiteCommand cmd = null;
                        cnn.Open();
                        cmd = cnn.CreateCommand();
                        // Only the 200 newest rows by DateTime come back; older rows stay in the
                        // file until CompactSQliteData_HistoryDB removes them.
                        cmd.CommandText = "SELECT * FROM History ORDER BY DateTime DESC LIMIT 200"; //解析History清單
                        // The select runs once here as a non-query, only as a gate; when the count
                        // is -1 it runs a second time through the reader below.
                        if (await cmd.ExecuteNonQueryAsync() == -1)
                        {
                            using (var Reader = await cmd.ExecuteReaderAsync())
                            {
                                while (Reader.Read())
                                {
                                    var temp = new Class_DataCenter.HistoryData();
                                    temp.ID = Convert.ToInt32(Reader["ID"]);
                                    temp.Server = Reader["Server"].ToString();
                                    temp.FileInfo = Reader["FileInfo"].ToString();
                                    // The time of day is dropped, so two rows from the same day
                                    // show the same text; the '/' in the format is replaced by the
                                    // current culture's date separator.
                                    temp.Datetime = Convert.ToDateTime(Convert.ToString(Reader["DateTime"])).ToString("yyyy/MM/dd"); ;
                                    temp.Status = Reader["Status"].ToString();

                                    HistoryData.Add(temp);
                                }
                            }
                        }
                    }
                    // When the gate fails, the list comes back empty; an exception in the middle
                    // of reading throws away the rows already gathered, and the empty list below
                    // is returned instead.
                    return HistoryData;
                }
            }
            catch
            {
            }

            // A missing file and any failure both give a new, empty list, never null.
            return new List<Class_DataCenter.HistoryData>();
        }

        //Execute Specific command on Database
        internal async static Task<bool> ExecuteSQliteData_HistoryDB(string Sql_Command)
        {
            //Execute
            try
            {

                //Checking HistoryDB File
                if (File.Exists(Class_DataCenter.HistoryDB))
                {

                    var success = false;

                    //Insert Specific data to Database
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        // Sql_Command runs exactly as passed in, as a single non-query call.
                        cmd.CommandText = Sql_Command;
                        await cmd.ExecuteNonQueryAsync();
                        // Set only after the command finishes without throwing, so true means the
                        // command ran, not that it changed any row.
                        success = true;
                    }

                    //回傳
                    if (success == true)
                    {
                        return true;
                    }

                }
            }
            catch
            {
            }

            return false;
        }

        //Insert one transfer into SQlite_History DataBase
        internal async static Task<bool> InsertSQliteData_HistoryDB(string Server, string FileInfo, string Status)
        {
            //Execute
            try
            {

                //Checking HistoryDB File
                if (File.Exists(Class_DataCenter.HistoryDB))
                {

                    var success = false;

                    //Insert Row
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        // DateTime is left to its CURRENT_TIMESTAMP default.
                        cmd.CommandText = "INSERT INTO History (Server, FileInfo, Status) VALUES (@Server, @FileInfo, @Status);";
                        // A null argument is stored as an empty string, which keeps the NOT NULL
                        // columns from rejecting the row.
                        cmd.Parameters.AddWithValue("@Server", Server ?? string.Empty);
                        cmd.Parameters.AddWithValue("@FileInfo", FileInfo ?? string.Empty);
                        cmd.Parameters.AddWithValue("@Status", Status ?? string.Empty);
                        await cmd.ExecuteNonQueryAsync();
                        // True once the insert completes; the new row's ID is not handed back.
                        success = true;
                    }

                    //回傳
                    if (success == true)
                    {
                        return true;
                    }

                }
            }
            catch
            {
            }

            return false;
        }

        //Delete SQlite_History DataBase Data by input ID
        internal async static Task<bool> DeleteSQliteData_HistoryDB(long ID = 0)
        {
            //Execute
            try
            {

                //Checking HistoryDB File
                if (File.Exists(Class_DataCenter.HistoryDB))
                {

                    var success = false;

                    //Delete Specific Row
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        // The long ID is written straight into the SQL text, so with the default
                        // of 0 only a row whose ID is 0 would match. SQLite matches table names
                        // without regard to case, so lowercase history reaches the History table.
                        cmd.CommandText = "DELETE FROM history WHERE ID = " + ID.ToString() + ";";
                        await cmd.ExecuteNonQueryAsync();
                        success = true;
                    }

                    //回傳
                    if (success == true)
                    {
                        // True even when no row had that ID.
                        return true;
                    }

                }
            }
            catch
            {
            }

            return false;
        }

        //Compact SQlite_History DataBase if number > 1000
        internal async static Task<bool> CompactSQliteData_HistoryDB()
        {

            //Initialize
            var success = false;
            // Zero is the marker for nothing to trim, and the delete below runs only when a real
            // ID replaces it.
            var ID = 0;
            var ID_Result = -1;

            //Execute
            try
            {

                //Checking HistoryDB File
                if (File.Exists(Class_DataCenter.HistoryDB))
                {


                    //Read Specific ID
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                    {
                        SQLiteCommand cmd = null;
                        cnn.Open();
                        cmd = cnn.CreateCommand();
                        // LIMIT 1000, 1 is SQLite's offset-then-count form: it skips the 1000
                        // newest rows and takes the next one. With 1500 rows it yields the 1001st
                        // newest row; with 1000 or fewer it yields none.
                        cmd.CommandText = "SELECT * FROM History ORDER BY DateTime DESC LIMIT 1000, 1"; //解析History清單

                        // The same select runs twice: first as a non-query, whose count goes into
                        // ID_Result, then through the reader that supplies the ID.
                        ID_Result = await cmd.ExecuteNonQueryAsync();

                        using (var Reader = await cmd.ExecuteReaderAsync())
                        {
                            if (Reader.Read()) ID = Convert.ToInt32(Reader["ID"]);
                        }
                    }

                    //Delete Specific data in Database
                    if (ID > 0)
                    {
                        using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.HistoryDB))
                        {
                            cnn.Open();
                            var cmd = cnn.CreateCommand();
                            // Rows are removed by ID, not by DateTime: every row with a smaller ID
                            // than the row found goes, and the found row itself stays. If IDs rise
                            // with insertion time, 1500 rows shrink to the newest 1001.
                            cmd.CommandText = "DELETE FROM History WHERE ID < " + ID.ToString() + ";";
                            // Success needs a non-negative affected count from the delete.
                            if (await cmd.ExecuteNonQueryAsync() >= 0) success = true;
                        }
                    }

                    //回傳
                    if (success == true)
                    {
                        return true;
                    }

                }
            }
            catch
            {
            }

            // Also reached when there are 1000 rows or fewer, so false here does not always mean
            // an error.
            return false;
        }

        //Check SQlite_Profile DataBase
        internal async static Task<bool> CheckSQlite_ProfileDB()
        {
            //Execute
            try
            {

                //Checking ProfileDB File
                if (File.Exists(Class_DataCenter.ProfileDB))
                {
                    //Checking Database table Active
                    var Active = false;
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.ProfileDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        // This is the same gate as the history check, using the Profile columns; a
                        // Profile table missing any of them fails the check.
                        cmd.CommandText = "SELECT ID, Username, Password, Permission, Enable FROM Profile";
                        if (await cmd.ExecuteNonQueryAsync() == -1) Active = true;
                    }
                    if (Active)
                        return true;
                }
            }
            catch
            {
            }

            return false;
        }

        //Create SQlite_Profile DataBase
        internal async static Task<bool> CreateSQlite_ProfileDB()
        {
            //Execute
            try
            {
                //Creating Directory
                if (!Directory.Exists(new DirectoryInfo(Class_DataCenter.ProfileDB).Parent.FullName))
                    Directory.CreateDirectory(new DirectoryInfo(Class_DataCenter.ProfileDB).Parent.FullName);

                //Reset DB
                if (File.Exists(Class_DataCenter.ProfileDB))
                    File.Delete(Class_DataCenter.ProfileDB);

                //Creating DB Table
                using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.ProfileDB))
                {
                    // Runs after any existing profile file was deleted, so every call starts with
                    // no profiles at all.
                    cnn.Open();
                    var cmd = cnn.CreateCommand();
                    // The schema puts no UNIQUE constraint on Username, so several rows can share
                    // one name.
                    cmd.CommandText = "CREATE TABLE Profile (ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                                                           "Username TEXT NOT NULL, " +
                                                           "Password TEXT NOT NULL, " +
                                                           "Permission INTEGER NOT NULL, " +
                                                           "Enable INTEGER NOT NULL);";
                    await cmd.ExecuteNonQueryAsync();
                }

                return true;
            }
            catch
            {
            }

            // Returned when creating the directory, deleting the old file or creating the table
            // throws.
            return false;
        }

        //Read SQlite_Profile DataBase from Database
        internal async static Task<List<Class_DataCenter.ProfileData>> ReadSQliteData_ProfileDB()
        {

            //Initialize
            var ProfileData = new List<Class_DataCenter.ProfileData>() { };

            //Execute
            try
            {

                //Checking ProfileDB File
                if (File.Exists(Class_DataCenter.ProfileDB))
                {
                    //Reading Database Table
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.ProfileDB))
                    {
                        SQLiteCommand cmd = null;
                        cnn.Open();
                        cmd = cnn.CreateCommand();
                        // Only the first 100 profiles by ID are returned; any further rows are
                        // never read.
                        cmd.CommandText = "SELECT * FROM Profile ORDER BY ID LIMIT 100"; //解析Profile清單

                        // The select runs once as a gate and, on -1, a second time through the
                        // reader.
                        if (await cmd.ExecuteNonQueryAsync() == -1)
                        {
                            using (var Reader = await cmd.ExecuteReaderAsync())
                            {
                                while (Reader.Read())
                                {
                                    var temp = new Class_DataCenter.ProfileData();
                                    temp.ID = Convert.ToInt32(Reader["ID"]);
                                    temp.Username = Reader["Username"].ToString();
                                    temp.Password = Reader["Password"].ToString();
                                    temp.Permission = Convert.ToInt32(Reader["Permission"]);
                                    // Convert.ToInt32 throws on a stored value that is not a whole
                                    // number, and that sends the whole read to the empty-list
                                    // fallback.
                                    temp.Enable = Convert.ToInt32(Reader["Enable"]);

                                    ProfileData.Add(temp);
                                }
                            }
                        }
                    }
                    // Empty when the gate fails; on an exception the partly filled list is dropped
                    // in favour of the one below.
                    return ProfileData;
                }
            }
            catch
            {
            }

            // A missing file and any failure both return an empty list rather than null.
            return new List<Class_DataCenter.ProfileData>();
        }

        //Execute Specific command on Database
        internal async static Task<bool> ExecuteSQliteData_ProfileDB(string Sql_Command)
        {
            //Execute
            try
            {

                //Checking ProfileDB File
                if (File.Exists(Class_DataCenter.ProfileDB))
                {

                    var success = false;

                    //Insert Specific data to Database
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.ProfileDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        cmd.CommandText = Sql_Command;
                        await cmd.ExecuteNonQueryAsync();
                        // True means the command ran without throwing, whatever number of rows it
                        // touched.
                        success = true;
                    }

                    //回傳
                    if (success == true)
                    {
                        return true;
                    }

                }
            }
            catch
            {
            }

            return false;
        }

        //Delete SQlite_Profile DataBase Data by input Username
        internal async static Task<bool> DeleteSQliteData_ProfileDB(string Username)
        {
            //Execute
            try
            {

                //Checking ProfileDB File
                if (File.Exists(Class_DataCenter.ProfileDB))
                {

                    var success = false;

                    //Delete Specific Row
                    using (var cnn = new SQLiteConnection("Data source=" + Class_DataCenter.ProfileDB))
                    {
                        cnn.Open();
                        var cmd = cnn.CreateCommand();
                        // Every row with exactly this Username is deleted, so all rows sharing a
                        // name go together.
                        cmd.CommandText = "DELETE FROM Profile WHERE Username=@Username;";
                        // A null name is passed as an empty string, which matches only profiles
                        // with an empty Username.
                        cmd.Parameters.AddWithValue("@Username", Username ?? string.Empty);
                        await cmd.ExecuteNonQueryAsync();
                        success = true;
                    }

                    //回傳
                    if (success == true)
                    {
                        // True even when no profile had that name.
                        return true;
                    }

                }
            }
            catch
            {
            }

            return false;
        }

    }
}
