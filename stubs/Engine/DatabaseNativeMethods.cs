// Stands in for the native media database behind FileCenterAssetDb (NativeMethods): the records,
// folders (TagsTable) and face groups are kept in SQLite (Microsoft.Data.Sqlite over the system's
// sqlite3), in the per-user data folder or the folder named by HIGHLIGHTREEL_DATA. Every change is
// reported back through the notification wrappers, as the native database did.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;

/// <summary>
/// Native link from the database to one FileCenterAssetDb: a GC handle to it.
/// </summary>
internal struct AssetDbNotificationWrapper
{
    public IntPtr Target;
}

namespace SmartMovie
{
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// The plainest tables the SQL of the library runs against. A folder is a 'Tag' row of
        /// RecordPropertys, a face group a LabelInfo row of its folder; detected faces sit in
        /// RecordTags (folder 0) and RecordLabel, faces added by hand in 'AdditionFace' rows.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS MainRecords(RecordID INTEGER PRIMARY KEY AUTOINCREMENT, Guid TEXT, FullPath TEXT, DisplayName TEXT, DateTaken INTEGER, FrameLength REAL, Options INTEGER);" +
            "CREATE TABLE IF NOT EXISTS RecordPropertys(RecordID INTEGER, PropertyName TEXT, PropertyValue TEXT, PropertyValue2 TEXT);" +
            "CREATE TABLE IF NOT EXISTS TagsTable(TagID INTEGER PRIMARY KEY AUTOINCREMENT, TagName TEXT, TagType INTEGER);" +
            "CREATE TABLE IF NOT EXISTS LabelInfo(LabelID INTEGER, TagID INTEGER, LabelName TEXT);" +
            "CREATE TABLE IF NOT EXISTS RecordTags(RecordID INTEGER, Label INTEGER);" +
            "CREATE TABLE IF NOT EXISTS RecordLabel(RecordID INTEGER, Label INTEGER, FolderID INTEGER);";

        /// <summary>
        /// The rows that put records in face group @p0 of folder @p1, one statement per table:
        /// {0} is the verb, {2} and {3} what follows the table, {1} narrows them to some records.
        /// </summary>
        private const string FaceRows =
            "{0} RecordLabel {2} Label=@p0 AND FolderID=@p1{1};" +
            "{0} RecordTags {2} Label=@p0 AND @p1=0{1};" +
            "{0} RecordPropertys {3} PropertyName='AdditionFace' AND PropertyValue=@p0 AND PropertyValue2=@p1{1};";

        /// <summary>
        /// Hand-made face groups are numbered from here, above the ids face detection gives.
        /// </summary>
        public const int FirstAdditionFaceId = 10000;

        private static readonly object _lock = new object();

        private static readonly List<IntPtr> _wrappers = new List<IntPtr>();

        private static SqliteConnection _connection;

        public static bool StartSession()
        {
            lock (_lock)
            {
                if (_connection != null)
                {
                    return true;
                }
                string folder = Environment.GetEnvironmentVariable("HIGHLIGHTREEL_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    // The per-user folder of BraverenApplication.LocalUserDataPath.
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    Assembly entry = Assembly.GetEntryAssembly();
                    if (entry != null)
                    {
                        AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyCompanyAttribute));
                        AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyProductAttribute));
                        folder = Path.Combine(folder, company?.Company ?? "", product?.Product ?? "");
                    }
                }
                try
                {
                    Directory.CreateDirectory(folder);
                    _connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "MediaLibrary.db"));
                    _connection.Open();
                }
                catch (Exception)
                {
                    _connection = null;
                    return false;
                }
                return Select(Schema) != null;
            }
        }

        public static void EndSession()
        {
            lock (_lock)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// The database is loaded when the session starts, so there is nothing to wait for.
        /// </summary>
        public static void WaitForDbLoad()
        {
        }

        /// <summary>
        /// Runs every statement of sql with the values as @p0, @p1...; returns all the rows of all
        /// of them, or null when there is no session or the SQL fails.
        /// </summary>
        public static List<object[]> Select(string sql, params object[] values)
        {
            lock (_lock)
            {
                if (_connection == null)
                {
                    return null;
                }
                try
                {
                    using (SqliteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        for (int i = 0; i < values.Length; i++)
                        {
                            command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                        }
                        List<object[]> rows = new List<object[]>();
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                while (reader.Read())
                                {
                                    object[] row = new object[reader.FieldCount];
                                    reader.GetValues(row);
                                    rows.Add(row);
                                }
                            }
                            while (reader.NextResult());
                        }
                        return rows;
                    }
                }
                catch (SqliteException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Select for a change: the notification wrappers hear of it afterwards.
        /// </summary>
        public static List<object[]> Execute(string sql, params object[] values)
        {
            List<object[]> rows = Select(sql, values);
            IntPtr[] wrappers;
            lock (_lock)
            {
                wrappers = _wrappers.ToArray();
            }
            foreach (IntPtr wrapper in wrappers)
            {
                global::Module1.ForwardAssetDbNotification((AssetDbNotificationWrapper*)wrapper, 0u, null);
            }
            return rows;
        }

        /// <summary>
        /// "@p{first},@p{first+1}..." for the ids, which are appended to values.
        /// </summary>
        public static string IdList(uint[] ids, List<object> values)
        {
            string[] names = new string[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                names[i] = "@p" + values.Count;
                values.Add(ids[i]);
            }
            return ids.Length == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>
        /// Fills results with the first column of every row; false when the SQL fails.
        /// </summary>
        public static bool Query(string sql, vfcore.CPUIntArray* results)
        {
            List<object[]> rows = Select(sql);
            if (rows == null)
            {
                return false;
            }
            foreach (object[] row in rows)
            {
                global::Module1.AddUIntArrayItem(results, (uint)Convert.ToInt64(row[0]));
            }
            return true;
        }

        public static AssetDbNotificationWrapper* NewNotificationWrapper(object assetDb)
        {
            AssetDbNotificationWrapper* wrapper = (AssetDbNotificationWrapper*)Marshal.AllocHGlobal(sizeof(AssetDbNotificationWrapper));
            wrapper->Target = GCHandle.ToIntPtr(GCHandle.Alloc(assetDb, GCHandleType.Weak));
            lock (_lock)
            {
                _wrappers.Add((IntPtr)wrapper);
            }
            return wrapper;
        }

        /// <summary>
        /// Bit 0 of flags also frees the wrapper itself.
        /// </summary>
        public static void DeleteNotificationWrapper(AssetDbNotificationWrapper* wrapper, uint flags)
        {
            lock (_lock)
            {
                _wrappers.Remove((IntPtr)wrapper);
            }
            GCHandle.FromIntPtr(wrapper->Target).Free();
            if ((flags & 1u) != 0)
            {
                Marshal.FreeHGlobal((IntPtr)wrapper);
            }
        }

        public static uint GetRecordId(_GUID recordGuid)
        {
            List<object[]> rows = Select("SELECT RecordID FROM MainRecords WHERE Guid=@p0;", (*(Guid*)&recordGuid).ToString());
            return rows != null && rows.Count > 0 ? (uint)(long)rows[0][0] : 0u;
        }

        public static bool DeleteRecords(uint[] recordIDs, uint tagID)
        {
            List<object> values = new List<object> { tagID };
            return DeleteRecords(IdList(recordIDs, values), values);
        }

        /// <summary>
        /// Takes the records of ids (an id list or a sub-select) out of folder @p0 and deletes
        /// those left in no folder. Folder 0, the "all" folder, and uint.MaxValue, no folder,
        /// stand for the whole library: there the records are deleted outright.
        /// </summary>
        private static bool DeleteRecords(string ids, List<object> values)
        {
            string sql = "DELETE FROM MainRecords WHERE RecordID IN ({0});";
            if (!IsWholeLibrary((uint)values[0]))
            {
                sql = "DELETE FROM MainRecords WHERE RecordID IN ({0}) AND RecordID NOT IN (SELECT RecordID FROM RecordPropertys WHERE PropertyName='Tag' AND PropertyValue<>@p0);" +
                    "DELETE FROM RecordPropertys WHERE PropertyName='Tag' AND PropertyValue=@p0 AND RecordID IN ({0});";
            }
            sql += "DELETE FROM RecordPropertys WHERE RecordID NOT IN (SELECT RecordID FROM MainRecords);" +
                "DELETE FROM RecordTags WHERE RecordID NOT IN (SELECT RecordID FROM MainRecords);" +
                "DELETE FROM RecordLabel WHERE RecordID NOT IN (SELECT RecordID FROM MainRecords);";
            return Execute(string.Format(sql, ids), values.ToArray()) != null;
        }

        public static bool IsWholeLibrary(uint tagID)
        {
            return tagID == 0 || tagID == uint.MaxValue;
        }

        public static bool DeleteAllRecords(uint tagID)
        {
            return DeleteRecords(IsWholeLibrary(tagID) ? "SELECT RecordID FROM MainRecords" : "SELECT RecordID FROM RecordPropertys WHERE PropertyName='Tag' AND PropertyValue=@p0", new List<object> { tagID });
        }

        /// <summary>
        /// Deletes the folder with its face groups and its records that are in no other folder.
        /// </summary>
        public static bool DeleteTagRecords(uint tagID)
        {
            return DeleteAllRecords(tagID) && Execute("DELETE FROM TagsTable WHERE TagID=@p0; DELETE FROM LabelInfo WHERE TagID=@p0; DELETE FROM RecordLabel WHERE FolderID=@p0; DELETE FROM RecordPropertys WHERE PropertyName='AdditionFace' AND PropertyValue2=@p0;", tagID) != null;
        }

        /// <summary>
        /// A name already given to a folder returns that folder's id, so creating a folder twice
        /// gives one folder. The first folder gets id 0; like record ids, folder ids are not handed
        /// out again (sqlite_sequence keeps the highest ever given). -1 on failure.
        /// </summary>
        public static int CreateTag(ushort* tagName, int tagType)
        {
            List<object[]> rows = Execute("INSERT INTO TagsTable SELECT (SELECT IFNULL(MAX(seq) + 1, 0) FROM sqlite_sequence WHERE name='TagsTable'), @p0, @p1 WHERE NOT EXISTS (SELECT 1 FROM TagsTable WHERE TagName=@p0);" +
                "SELECT TagID FROM TagsTable WHERE TagName=@p0;", new string((char*)tagName), tagType);
            return rows != null && rows.Count > 0 ? (int)(long)rows[0][0] : -1;
        }

        public static bool UpdateTagName(ushort* tagName, uint tagID)
        {
            return Execute("UPDATE TagsTable SET TagName=@p0 WHERE TagID=@p1;", new string((char*)tagName), tagID) != null;
        }

        /// <summary>
        /// A new face group of the folder, numbered after the folder's last hand-made one.
        /// </summary>
        public static uint CreateNewFaceGroup(int folderID)
        {
            List<object[]> rows = Execute("INSERT INTO LabelInfo SELECT MAX(IFNULL(MAX(LabelID) + 1, 0), @p1), @p0, NULL FROM LabelInfo WHERE TagID=@p0;" +
                "SELECT MAX(LabelID) FROM LabelInfo WHERE TagID=@p0;", folderID, FirstAdditionFaceId);
            return rows != null ? (uint)(long)rows[0][0] : uint.MaxValue;
        }

        /// <summary>
        /// Moves the face rows of the records (all when recordIDs is null) from one group to
        /// another.
        /// </summary>
        public static void MoveToFaceGroup(uint[] recordIDs, int from, int to, int folderID)
        {
            List<object> values = new List<object> { from, folderID, to };
            string ids = recordIDs == null ? "" : " AND RecordID IN (" + IdList(recordIDs, values) + ")";
            Execute(string.Format(FaceRows, "UPDATE", ids, "SET Label=@p2 WHERE", "SET PropertyValue=@p2 WHERE"), values.ToArray());
        }

        public static void MergeFaceGroup(int from, int to, int folderID)
        {
            MoveToFaceGroup(null, from, to, folderID);
            Execute("DELETE FROM LabelInfo WHERE LabelID=@p0 AND TagID=@p1;", from, folderID);
        }

        public static void RemoveFromFaceGroup(uint[] recordIDs, int from, int folderID)
        {
            List<object> values = new List<object> { from, folderID };
            string ids = " AND RecordID IN (" + IdList(recordIDs, values) + ")";
            Execute(string.Format(FaceRows, "DELETE FROM", ids, "WHERE", "WHERE"), values.ToArray());
            RemoveEmptyFaceGroup(from, folderID);
        }

        /// <summary>
        /// Deletes the face group only when no record is left in it.
        /// </summary>
        public static void RemoveEmptyFaceGroup(int faceID, int folderID)
        {
            List<object[]> members = Select(string.Format(FaceRows, "SELECT RecordID FROM", "", "WHERE", "WHERE"), faceID, folderID);
            if (members != null && members.Count == 0)
            {
                Execute("DELETE FROM LabelInfo WHERE LabelID=@p0 AND TagID=@p1;", faceID, folderID);
            }
        }

        /// <summary>
        /// Face positions come from face detection, which the engine's stand-in does without: no
        /// face is found in a record.
        /// </summary>
        public static bool FindFaceInfo(Guid recordGuid, int faceID, int folderID)
        {
            return false;
        }

        /// <summary>
        /// The most central face of a group is measured on the detected faces, of which there are
        /// none: -1, no record stands out.
        /// </summary>
        public static int GetMostCentralImg(uint[] recordIDs, int faceID, int folderID)
        {
            return -1;
        }
    }
}
