/*
 * Wraps a native media-library database behind IAssetDb. A session must be opened with StartUp
 * before records can be added or read, and it stays usable until ShutDown. Most operations call
 * NativeMethods directly, then call GC.KeepAlive. A record is stored as one MainRecords row plus
 * RecordPropertys rows (DataType, Duration, AdditionFace). WriteFileRecord writes these rows and
 * RetrieveRecord reads them back into a DbFileRecord. AssetDbChanged subscribers are kept in a
 * locked list and called through RaiseEvent. The native notification wrapper made in the
 * constructor is released once, by Dispose or by the finalizer.
 */
namespace SmartMovie
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;

    public partial class FileCenterAssetDb : IAssetDb, IAssetDbQuery, IDisposable
    {
        /// <summary>
        /// Set from the native result of StartUp and cleared by ShutDown. While it is false,
        /// AddRecord returns false, GetDbObject returns null and the one-argument Query returns an
        /// empty list. The Select-based methods further down do not check it.
        /// </summary>
        private bool _sessionStarted;

        /// <summary>
        /// Guards _eventHandlers in the add and remove accessors and while raise_AssetDbChanged
        /// copies the list.
        /// </summary>
        private object _eventHandlerLock;

        /// <summary>
        /// Created on the first add, so it stays null until someone subscribes. Adding the same
        /// handler twice makes it run twice, and each remove takes away one occurrence.
        /// </summary>
        private List<EventHandler<AssetDbChangedEventArgs>> _eventHandlers;

        /// <summary>
        /// Native object made for this instance. FinalizeAssetDb frees it and sets the field to
        /// null, so it is released only once.
        /// </summary>
        private unsafe AssetDbNotificationWrapper* _notificationWrapper;

        /// <summary>
        /// The notification wrapper is how the database reports its changes as AssetDbChanged.
        /// </summary>
        public unsafe FileCenterAssetDb()
        {
            this._eventHandlerLock = new object();
            // The wrapper is tied to this instance; it is the only native resource that Dispose
            // and the finalizer release.
            this._notificationWrapper = NativeMethods.NewNotificationWrapper(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization. It takes
        /// the disposing=false path.
        /// </summary>
        ~FileCenterAssetDb()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Both branches end in FinalizeAssetDb; the disposing path only passes through
        /// DestroyAssetDb first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DestroyAssetDb();
            }
            else
            {
                this.FinalizeAssetDb();
            }
        }

        private void DestroyAssetDb()
        {
            this.FinalizeAssetDb();
        }

        private unsafe void FinalizeAssetDb()
        {
            // The field is copied to a local and checked for null, so a second call finds null and
            // does nothing.
            AssetDbNotificationWrapper* notificationWrapper = this._notificationWrapper;
            if (notificationWrapper != null)
            {
                NativeMethods.DeleteNotificationWrapper(notificationWrapper, 1u);
                this._notificationWrapper = null;
            }
            // Keeps this instance reachable until the native call has returned, so the finalizer
            // cannot run in the middle of it. The same pattern follows the native calls throughout
            // the class.
            GC.KeepAlive(this);
        }

        public virtual string Description
        {
            get
            {
                return "FileCenterAssetDb";
            }
        }

        public virtual event EventHandler<AssetDbChangedEventArgs> AssetDbChanged
        {
            add
            {
                try
                {
                    Monitor.Enter(this._eventHandlerLock);
                    if (this._eventHandlers == null)
                    {
                        this._eventHandlers = new List<EventHandler<AssetDbChangedEventArgs>>();
                    }
                    // A null handler still causes the list to be created, but nothing is added to
                    // it.
                    if (value != null)
                    {
                        this._eventHandlers.Add(value);
                    }
                }
                finally
                {
                    Monitor.Exit(this._eventHandlerLock);
                }
            }
            remove
            {
                try
                {
                    Monitor.Enter(this._eventHandlerLock);
                    if (this._eventHandlers != null)
                    {
                        // Removing a handler that was never added is ignored.
                        this._eventHandlers.Remove(value);
                    }
                }
                finally
                {
                    Monitor.Exit(this._eventHandlerLock);
                }
            }
        }

        /// <summary>
        /// Copies the handler list under the lock and calls the handlers outside it. A handler can
        /// therefore subscribe or unsubscribe without deadlock and without changing the loop that
        /// is running. The null test on the field happens before the lock is taken.
        /// </summary>
        private void raise_AssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            List<EventHandler<AssetDbChangedEventArgs>> eventHandlers;
            if (this._eventHandlers != null)
            {
                eventHandlers = null;
                try
                {
                    Monitor.Enter(this._eventHandlerLock);
                    eventHandlers = new List<EventHandler<AssetDbChangedEventArgs>>();
                    eventHandlers.AddRange(this._eventHandlers);
                }
                finally
                {
                    Monitor.Exit(this._eventHandlerLock);
                }
                if (eventHandlers != null)
                {
                    foreach (EventHandler<AssetDbChangedEventArgs> currentHandler in eventHandlers)
                    {
                        if (currentHandler != null)
                        {
                            try
                            {
                                // Any exception from a handler is swallowed, so the handlers after
                                // it still run.
                                currentHandler(sender, e);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        public virtual void StartUp()
        {
            // A failed native start leaves the flag false, which turns off the session-checked
            // methods.
            this._sessionStarted = NativeMethods.StartSession();
            GC.KeepAlive(this);
        }

        public virtual void ShutDown()
        {
            // Calling ShutDown without a started session does nothing.
            if (!this._sessionStarted)
            {
                return;
            }
            NativeMethods.EndSession();
            this._sessionStarted = false;
            GC.KeepAlive(this);
        }

        public virtual bool AddRecord(DbRecord record)
        {
            bool added;
            DbFileRecord dbFileRecord = null;
            if (!this._sessionStarted)
            {
                return false;
            }
            added = false;
            // Only DbFileRecord instances are stored; any other record type is rejected with
            // false.
            dbFileRecord = (record as DbFileRecord);
            if (dbFileRecord != null)
            {
                added = this.AddFileRecord(dbFileRecord);
            }
            else
            {
                return false;
            }
            if (added)
            {
                // On success the in-memory record is marked as matching what is stored.
                record.MarkClean();
            }
            return added;
        }

        /// <summary>
        /// TagID 0 (the "all" folder) and uint.MaxValue (no folder) stand for the whole library and
        /// clear every record thumbnail. For any other tag, only records whose single Tag
        /// property is this tag lose their thumbnails. Records that also carry other tags keep
        /// theirs.
        /// </summary>
        public virtual bool DeleteAllRecords(uint TagID)
        {
            List<uint> recordIds = null;
            string queryExpression = null;
            if (NativeMethods.IsWholeLibrary(TagID))
            {
                ThumbnailLoader.DeleteAllRecordThumbs();
            }
            else
            {
                // The inner SELECT counts the Tag rows of each record and keeps the records that
                // have exactly one. The outer SELECT keeps those whose single tag is TagID.
                // Example: a record tagged 5 and 7 has a count of 2, so deleting tag 5 leaves its
                // thumbnail.
                queryExpression = "SELECT RecordID from RecordPropertys WHERE PropertyName='Tag' and PropertyValue in (" + TagID + ") and RecordID in(select recordid from(select RecordID, count(RecordID) as count from RecordPropertys where PropertyName = 'Tag' GROUP BY recordid) where count = 1)";
                recordIds = this.Query(queryExpression);
                // A null result from a failed query, or an empty one, skips the thumbnail step;
                // the native delete below runs either way.
                if (recordIds != null && recordIds.Count > 0)
                {
                    ThumbnailLoader.DeleteRecordThumbs(recordIds.ToArray());
                }
            }
            // Thumbnails are removed before the records. The value returned is the native result
            // alone.
            bool result = NativeMethods.DeleteAllRecords(TagID);
            GC.KeepAlive(this);
            return result;
        }

        public virtual bool DeleteTagRecords(uint TagID)
        {
            bool result = NativeMethods.DeleteTagRecords(TagID);
            GC.KeepAlive(this);
            return result;
        }

        public virtual void WaitForDBLoad()
        {
            NativeMethods.WaitForDbLoad();
            GC.KeepAlive(this);
        }

        public virtual bool FindRecord(DbRecordKeyPattern pattern, out uint recordId)
        {
            DbFileRecordKeyPattern dbFilePattern = (pattern as DbFileRecordKeyPattern);
            bool result;
            // recordId stays 0 unless a file pattern finds a match; 0 means not found here and in
            // FindFileRecord.
            recordId = 0;
            if (dbFilePattern != null)
            {
                result = this.FindFileRecord(dbFilePattern, out recordId);
            }
            else
            {
                result = false;
            }
            return result;
        }

        public virtual DbRecord GetDbObject(Guid recordGuid)
        {
            // Resolves the Guid to a record id natively; the session check happens in the id
            // overload.
            uint recordID = NativeMethods.GetRecordId(GuidConverter.GuidToGUID(recordGuid));
            GC.KeepAlive(this);
            return this.GetDbObject(recordID);
        }

        public virtual DbRecord GetDbObject(uint recordID)
        {
            DbRecord dbRecord = null;
            DbRecord result;
            // Without a session the result is null without touching the database. With a session,
            // it is null when no MainRecords row has the id.
            if (!this._sessionStarted)
            {
                result = dbRecord;
            }
            else
            {
                dbRecord = this.RetrieveRecord(recordID);
                result = dbRecord;
            }
            return result;
        }

        public virtual uint GetRecordID(Guid recordGuid)
        {
            uint result = NativeMethods.GetRecordId(GuidConverter.GuidToGUID(recordGuid));
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Result cases: an empty list when there is no session, and null when the native query
        /// fails. Callers here treat null as no records.
        /// </summary>
        public virtual List<uint> Query(string queryExpression)
        {
            List<uint> ids;
            if (!this._sessionStarted)
            {
                ids = new System.Collections.Generic.List<uint>(0);
            }
            else
            {
                ids = this.Query(queryExpression, DbRecordSortKey.Null, DbRecordSortOrder.Null, DbRecordSortKey.Null, DbRecordSortOrder.Null);
            }
            return ids;
        }

        public virtual List<uint> QueryByDate(DateTime time)
        {
            // The time of day is dropped, giving a one-day window from midnight up to, not
            // including, the next midnight. Example: 14:30 on some day becomes 00:00 that day, and
            // endTime is 00:00 the following day.
            time = new DateTime(time.Year, time.Month, time.Day);
            TimeSpan days = new TimeSpan(1, 0, 0, 0);
            DateTime endTime = time + days;
            return this.QueryByDate(time, endTime);
        }

        public virtual void MergeFaceGroup(int from, int to, int folderID)
        {
            NativeMethods.MergeFaceGroup(from, to, folderID);
            GC.KeepAlive(this);
        }

        public virtual void RemoveEmptyFaceGroup(int faceID, int folderID)
        {
            NativeMethods.RemoveEmptyFaceGroup(faceID, folderID);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The name is copied into a native Unicode buffer that is freed when the using block ends.
        /// The tag type is passed as its integer value.
        /// </summary>
        public virtual unsafe int CreateTag(string tagName, TagType tagType)
        {
            int result;
            using (UnmanagedUnicodeString nativeTagName = new UnmanagedUnicodeString(tagName))
            {
                result = NativeMethods.CreateTag(nativeTagName.op_Implicit(), (int)tagType);
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The bool is marshalled as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool UpdateTagName(string tagName, uint tagID)
        {
            bool result;
            using (UnmanagedUnicodeString nativeTagName = new UnmanagedUnicodeString(tagName))
            {
                result = NativeMethods.UpdateTagName(nativeTagName.op_Implicit(), tagID);
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Public entry point for raising AssetDbChanged, with this database as the sender.
        /// </summary>
        public void RaiseEvent(AssetDbChangedEventArgs e)
        {
            this.raise_AssetDbChanged(this, e);
        }

        /// <summary>
        /// Null keys, the only ones there are, keep the order the query gave.
        /// </summary>
        private void SortInPlace(ResultsArray recordIds, DbRecordSortKey level1SortKey, DbRecordSortOrder level1SortOrder, DbRecordSortKey level2SortKey, DbRecordSortOrder level2SortOrder)
        {
            recordIds.SetSortParameters(level1SortKey, level1SortOrder, level2SortKey, level2SortOrder);
        }

        /// <summary>
        /// Null when the query fails.
        /// </summary>
        private unsafe List<uint> Query(string queryExpression, DbRecordSortKey level1SortKey, DbRecordSortOrder level1SortOrder, DbRecordSortKey level2SortKey, DbRecordSortOrder level2SortOrder)
        {
            // The ResultsArray is disposed on every path, including the early return on failure.
            using (ResultsArray recordIds = new ResultsArray())
            {
                if (!NativeMethods.Query(queryExpression, recordIds.GetArray()))
                {
                    // Null is kept separate from an empty list, so callers can tell a failed query
                    // from one that found nothing.
                    return null;
                }
                this.SortInPlace(recordIds, level1SortKey, level1SortOrder, level2SortKey, level2SortOrder);
                List<uint> ids = new List<uint>();
                for (int i = 0; i < recordIds.Count; i++)
                {
                    ids.Add(recordIds[i]);
                }
                return ids;
            }
        }

        /// <summary>
        /// Reads the first column of each row through Convert.ToInt64 before casting to uint, so
        /// any numeric column type works. Null rows give a null list.
        /// </summary>
        private static List<uint> Ids(List<object[]> rows)
        {
            return rows?.ConvertAll(row => (uint)Convert.ToInt64(row[0]));
        }

        /// <summary>
        /// The first column of the first row as text; null when there is none.
        /// </summary>
        private static string Text(List<object[]> rows)
        {
            return rows != null && rows.Count > 0 ? Convert.ToString(rows[0][0]) : null;
        }

        /// <summary>
        /// Records taken from the earlier of the two dates up to, not including, the later one.
        /// </summary>
        public virtual List<uint> QueryByDate(DateTime ft, DateTime st)
        {
            // Min and Max make the argument order irrelevant: passing the later date first gives
            // the same window. Both bounds are compared as ticks.
            return Ids(NativeMethods.Select("SELECT RecordID FROM MainRecords WHERE DateTaken >= @p0 AND DateTaken < @p1;", Math.Min(ft.Ticks, st.Ticks), Math.Max(ft.Ticks, st.Ticks)));
        }

        public virtual string QueryString(string queryExpression)
        {
            // Runs the expression as given and returns only the first column of the first row.
            return Text(NativeMethods.Select(queryExpression));
        }

        public virtual string GetTagName(uint tagID)
        {
            // Returns null when no tag has the id.
            return Text(NativeMethods.Select("SELECT TagName FROM TagsTable WHERE TagID=@p0;", tagID));
        }

        /// <summary>
        /// The earliest date taken of the records that the query eventStr finds; false when it
        /// finds none.
        /// </summary>
        public virtual bool GetFirstEventDate(string eventStr, out DateTime time)
        {
            time = DateTime.MaxValue;
            // A failed query counts as no records. Ids whose record is missing or is not a file
            // record are skipped. Each id costs two database reads through GetDbObject.
            foreach (uint recordId in this.Query(eventStr) ?? new List<uint>())
            {
                DbFileRecord record = this.GetDbObject(recordId) as DbFileRecord;
                if (record != null && record.DateTaken < time)
                {
                    time = record.DateTaken;
                }
            }
            return time != DateTime.MaxValue;
        }

        /// <summary>
        /// A record without a Guid gets a new one; the record then carries the id it is stored
        /// under.
        /// </summary>
        private bool AddFileRecord(DbFileRecord record)
        {
            // A Guid is assigned before the insert because both the insert and the id lookup after
            // it find the row by Guid.
            if (record.Guid == Guid.Empty)
            {
                record.Guid = Guid.NewGuid();
            }
            if (!this.WriteFileRecord("INSERT INTO MainRecords(Guid, FullPath, DisplayName, DateTaken, FrameLength, Options) VALUES(@p0, @p1, @p2, @p3, @p4, @p5);", record, true))
            {
                return false;
            }
            // The new row's id is read back by its Guid and written into the record.
            record.Id = this.GetRecordID(record.Guid);
            return true;
        }

        private const string UpdateMainRecordSql = "UPDATE MainRecords SET FullPath=@p1, DisplayName=@p2, DateTaken=@p3, FrameLength=@p4, Options=@p5 WHERE Guid=@p0;";

        public virtual bool UpdateMainRecord(DbRecord record)
        {
            // Updates only the MainRecords columns; the DataType and Duration rows stay as they
            // are.
            return this.WriteFileRecord(UpdateMainRecordSql, record as DbFileRecord, false);
        }

        public virtual bool UpdateRecord(DbRecord record)
        {
            // Also replaces the DataType and Duration rows. A record that is not a file record
            // makes both update methods return false.
            return this.WriteFileRecord(UpdateMainRecordSql, record as DbFileRecord, true);
        }

        /// <summary>
        /// Runs sql over the record's MainRecords values (@p0 Guid to @p5 Options, favourites in
        /// bit 16) and, with properties, rewrites its DataType and Duration rows; a record of no
        /// known length (a picture, or media whose length can't be read) gets a Duration row
        /// without a value, so the library's sort by length lists it. Paths are kept with forward
        /// slashes, times in ticks. Only file records are stored.
        /// </summary>
        private bool WriteFileRecord(string sql, DbFileRecord record, bool properties)
        {
            if (record == null)
            {
                return false;
            }
            if (properties)
            {
                // The appended statements find the RecordID through the Guid. Deleting first keeps
                // repeated writes from piling up duplicate rows. PropertyValue2 is NULL for both
                // inserts.
                sql += "DELETE FROM RecordPropertys WHERE PropertyName IN ('DataType', 'Duration') AND RecordID=(SELECT RecordID FROM MainRecords WHERE Guid=@p0);" +
                    "INSERT INTO RecordPropertys SELECT RecordID, 'DataType', @p6, NULL FROM MainRecords WHERE Guid=@p0;" +
                    "INSERT INTO RecordPropertys SELECT RecordID, 'Duration', @p7, NULL FROM MainRecords WHERE Guid=@p0;";
            }
            // FrameLength is stored as seconds or as NULL. RetrieveRecord restores it only when
            // the column reads back as a double.
            object frameLength = record.FrameLength.IsAssigned ? (object)record.FrameLength.Seconds : null;
            // Seconds are turned into rounded ticks. Example: 1.5 s becomes 15,000,000 ticks, and
            // reading it back divides by TicksPerSecond to give 1.5 again.
            object duration = record.Duration.IsAssigned ? (object)(long)Math.Round(record.Duration.Seconds * TimeSpan.TicksPerSecond) : null;
            // The arguments fill @p0 to @p7 in order. A null result from Execute counts as
            // failure.
            return NativeMethods.Execute(sql, record.Guid.ToString(), record.FullPath?.Replace('\\', '/'), record.DisplayName, record.DateTaken.Ticks, frameLength, record.FavoriteStatus, record.AssetType, duration) != null;
        }

        private bool FindFileRecord(DbFileRecordKeyPattern pattern, out uint recordId)
        {
            // The path is stored with forward slashes and compared case-insensitively. When
            // several rows match, the first id returned wins.
            List<uint> ids = Ids(NativeMethods.Select("SELECT RecordID FROM MainRecords WHERE FullPath=@p0 COLLATE NOCASE;", pattern.FullPath?.Replace('\\', '/')));
            recordId = ids != null && ids.Count > 0 ? ids[0] : 0u;
            return recordId != 0;
        }

        /// <summary>
        /// Null when no record has the id. Faces come keyed by folder: the detected ones from
        /// RecordLabel and, for folder 0, RecordTags; those added by hand from AdditionFace rows.
        /// </summary>
        private DbRecord RetrieveRecord(uint recordID)
        {
            // The column order here sets the indexes read from main below.
            List<object[]> rows = NativeMethods.Select("SELECT Guid, FullPath, DisplayName, DateTaken, FrameLength, Options FROM MainRecords WHERE RecordID=@p0;", recordID);
            if (rows == null || rows.Count == 0)
            {
                return null;
            }
            object[] main = rows[0];
            DbFileRecord record = new DbFileRecord();
            record.Id = recordID;
            // The Guid is parsed from the string form that WriteFileRecord stores.
            record.Guid = new Guid((string)main[0]);
            record.FullPath = main[1] as string;
            record.DisplayName = main[2] as string;
            // DateTaken is read back as ticks and must come back as a long.
            record.DateTaken = new DateTime((long)main[3]);
            record.FrameLength = main[4] is double ? new MTime((double)main[4]) : MTime.Unassigned;
            record.FavoriteStatus = (uint)(long)main[5];
            record.Duration = MTime.Unassigned;
            // The three sources are merged into one (name, value, value2) shape. UNION also
            // removes identical rows, and faces from RecordTags always get folder 0.
            rows = NativeMethods.Select("SELECT PropertyName, PropertyValue, PropertyValue2 FROM RecordPropertys WHERE RecordID=@p0 UNION SELECT 'Face', Label, FolderID FROM RecordLabel WHERE RecordID=@p0 UNION SELECT 'Face', Label, 0 FROM RecordTags WHERE RecordID=@p0;", recordID);
            foreach (object[] row in rows)
            {
                // A Duration row without a value leaves the length unassigned.
                if (row[1] is DBNull)
                {
                    continue;
                }
                // Every value is read as a long. DataType is cast to uint, Duration is turned from
                // ticks back into seconds, and unknown property names are ignored.
                long value = Convert.ToInt64(row[1]);
                switch ((string)row[0])
                {
                    case "DataType":
                        record.AssetType = (uint)value;
                        break;
                    case "Duration":
                        record.Duration = new MTime(value / (double)TimeSpan.TicksPerSecond);
                        break;
                    case "Face":
                        AddFace(record.FaceIDs, row[2], value);
                        break;
                    case "AdditionFace":
                        AddFace(record.AdditionFaceIDs, row[2], value);
                        break;
                }
            }
            // A record that has just been read is marked as matching the database.
            record.MarkClean();
            return record;
        }

        /// <summary>
        /// Groups face ids by folder, creating a folder's list the first time that folder appears.
        /// </summary>
        private static void AddFace(Dictionary<int, List<int>> faces, object folderID, long faceID)
        {
            int folder = Convert.ToInt32(folderID);
            if (!faces.ContainsKey(folder))
            {
                faces[folder] = new List<int>();
            }
            faces[folder].Add((int)faceID);
        }

        /// <summary>
        /// The records leave the folder tagID, and those in no other folder are deleted; folder 0
        /// and uint.MaxValue stand for the whole library.
        /// </summary>
        public virtual bool DeleteRecords(uint[] recordIDs, uint tagID)
        {
            // Thumbnails of every listed record are removed before the native call, whether or not
            // the record stays in another folder.
            ThumbnailLoader.DeleteRecordThumbs(recordIDs);
            bool result = NativeMethods.DeleteRecords(recordIDs, tagID);
            GC.KeepAlive(this);
            return result;
        }

        public virtual bool RelinkRecord(uint recordID, string file)
        {
            // file must not be null, since Replace is called on it directly. The path is stored
            // with forward slashes, like WriteFileRecord.
            return NativeMethods.Execute("UPDATE MainRecords SET FullPath=@p1 WHERE RecordID=@p0;", recordID, file.Replace('\\', '/')) != null;
        }

        public virtual bool UpdateRecordFaceName(uint faceID, string faceName, int tagID)
        {
            // The name is @p0, and the label and tag ids are @p1 and @p2.
            return NativeMethods.Execute("UPDATE LabelInfo SET LabelName=@p0 WHERE LabelID=@p1 AND TagID=@p2;", faceName, faceID, tagID) != null;
        }

        /// <summary>
        /// A new face group of the folder holding the records.
        /// </summary>
        public virtual uint CreateFaceGroup(uint[] recordIDs, int folderID)
        {
            // First creates the group natively, then adds the records to it by hand under the new
            // id.
            uint faceId = this.CreateNewFaceGroup(folderID);
            this.SetAdditionFace(recordIDs, (int)faceId, folderID);
            return faceId;
        }

        public virtual uint CreateNewFaceGroup(int folderID)
        {
            uint result = NativeMethods.CreateNewFaceGroup(folderID);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Adds the records by hand to the face group; a record already in it is not added twice.
        /// </summary>
        public virtual void SetAdditionFace(uint[] recordIDs, int faceId, int folderID)
        {
            // faceId and folderID become @p0 and @p1. The list is passed to IdList before Execute
            // gets it, so any values IdList adds are sent as well.
            List<object> values = new List<object> { faceId, folderID };
            // Joining on MainRecords drops ids that have no record, and the NOT IN subquery skips
            // records that already have this AdditionFace row.
            NativeMethods.Execute(string.Format("INSERT INTO RecordPropertys SELECT RecordID, 'AdditionFace', @p0, @p1 FROM MainRecords WHERE RecordID IN ({0}) AND RecordID NOT IN (SELECT RecordID FROM RecordPropertys WHERE PropertyName='AdditionFace' AND PropertyValue=@p0 AND PropertyValue2=@p1);", NativeMethods.IdList(recordIDs, values)), values.ToArray());
        }

        public virtual void MoveToFaceGroup(uint[] recordIDs, int from, int to, int folderID)
        {
            NativeMethods.MoveToFaceGroup(recordIDs, from, to, folderID);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The face group goes once no record is left in it.
        /// </summary>
        public virtual void RemoveFromFaceGroup(uint[] recordIDs, int from, int folderID)
        {
            NativeMethods.RemoveFromFaceGroup(recordIDs, from, folderID);
            GC.KeepAlive(this);
        }

        public virtual bool FindFaceInfo(Guid id, int faceID, int folderID, out int frame, out Rect rec, out int second)
        {
            frame = 0;
            rec = Rect.Empty;
            second = 0;
            return NativeMethods.FindFaceInfo(id, faceID, folderID);
        }

        public virtual int GetMostCentralImg(uint[] recordIDs, int faceID, int folderID)
        {
            return NativeMethods.GetMostCentralImg(recordIDs, faceID, folderID);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed so the native wrapper is not released a second time.
            GC.SuppressFinalize(this);
        }
    }
}
