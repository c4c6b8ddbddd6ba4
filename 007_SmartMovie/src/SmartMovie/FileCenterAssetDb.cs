namespace SmartMovie
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;

    public partial class FileCenterAssetDb : IAssetDb, IAssetDbQuery, IDisposable
    {
        /// <summary>
        /// Set only from the result of NativeMethods.StartSession. While it is false, AddRecord,
        /// GetDbObject and Query do no work.
        /// </summary>
        private bool _sessionStarted;

        private object _eventHandlerLock;

        private List<EventHandler<AssetDbChangedEventArgs>> _eventHandlers;

        private unsafe AssetDbNotificationWrapper* _notificationWrapper;

        /// <summary>
        /// The finalizer only frees the native notification wrapper, which is the same work
        /// DestroyAssetDb does on explicit disposal.
        /// </summary>
        ~FileCenterAssetDb()
        {
            this.Dispose(false);
        }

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

        /// <summary>
        /// Running this twice is harmless: the pointer is cleared after the delete, so a later call
        /// finds null and skips it.
        /// </summary>
        private unsafe void FinalizeAssetDb()
        {
            AssetDbNotificationWrapper* notificationWrapper = this._notificationWrapper;
            if (notificationWrapper != null)
            {
                NativeMethods.DeleteNotificationWrapper(notificationWrapper, 1u);
                this._notificationWrapper = null;
            }
            // Keeps this object reachable until the native delete has returned, so its finalizer
            // cannot start during the call.
            GC.KeepAlive(this);
        }

        public virtual string Description
        {
            get
            {
                string result;
                result = "FileCenterAssetDb";
                return result;
            }
        }

        /// <summary>
        /// Subscribers are kept in a list guarded by _eventHandlerLock. A null handler is ignored.
        /// Adding the same handler twice stores it twice, and each remove takes out one copy.
        /// </summary>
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
        /// Handlers run on a snapshot copied under the lock. A handler that subscribes or
        /// unsubscribes during a callback does not change the current pass.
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
                            // An exception from one handler is swallowed so the remaining handlers
                            // still run.
                            try
                            {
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

        /// <summary>
        /// The native start can fail. Its result is kept so later calls can tell whether a session
        /// exists.
        /// </summary>
        public virtual void StartUp()
        {
            this._sessionStarted = NativeMethods.StartSession();
            GC.KeepAlive(this);
        }

        public virtual void ShutDown()
        {
            // Calling ShutDown with no started session, or a second time, does nothing.
            if (!this._sessionStarted)
            {
                return;
            }
            NativeMethods.EndSession();
            this._sessionStarted = false;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Only DbFileRecord is handled. Any other record type, or a call before StartUp, returns
        /// false without touching the store. The record is marked clean only when the add succeeds.
        /// </summary>
        public virtual bool AddRecord(DbRecord record)
        {
            bool flag;
            DbFileRecord dbFileRecord = null;
            if (!this._sessionStarted)
            {
                return false;
            }
            flag = false;
            dbFileRecord = (record as DbFileRecord);
            if (dbFileRecord != null)
            {
                flag = this.AddFileRecord(dbFileRecord);
            }
            else
            {
                return false;
            }
            if (flag)
            {
                record.MarkClean();
            }
            return flag;
        }

        /// <summary>
        /// TagID 0 clears every record thumbnail. For any other tag, only records whose single Tag
        /// property is this tag lose their thumbnails. Records that also carry other tags keep
        /// theirs.
        /// </summary>
        public virtual bool DeleteAllRecords(uint TagID)
        {
            List<uint> recordIds = null;
            string queryExpression = null;
            if (TagID == 0)
            {
                ThumbnailLoader.DeleteAllRecordThumbs();
            }
            else
            {
                // The inner subquery counts Tag rows per record, and the outer filter keeps
                // records with exactly one, equal to TagID. For TagID 5, a record tagged only 5 is
                // picked, while one tagged 5 and 7 is not.
                queryExpression = "SELECT RecordID from RecordPropertys WHERE PropertyName='Tag' and PropertyValue in (" + TagID + ") and RecordID in(select recordid from(select RecordID, count(RecordID) as count from RecordPropertys where PropertyName = 'Tag' GROUP BY recordid) where count = 1)";
                recordIds = this.Query(queryExpression);
                if (recordIds != null && recordIds.Count > 0)
                {
                    // Thumbnails are removed before the native delete, while the query can still
                    // find the records.
                    ThumbnailLoader.DeleteRecordThumbs(recordIds.ToArray());
                }
            }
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

        public virtual bool FindRecord(DbRecordKeyPattern pattern, ref uint recordId)
        {
            DbFileRecordKeyPattern dbFilePattern = null;
            dbFilePattern = (pattern as DbFileRecordKeyPattern);
            bool result;
            if (dbFilePattern != null)
            {
                result = this.FindFileRecord(dbFilePattern, ref recordId);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The Guid is first mapped to a native record id. The uint overload then returns null when
        /// no session is started.
        /// </summary>
        public virtual DbRecord GetDbObject(Guid recordGuid)
        {
            DbRecord record;
            uint recordID = NativeMethods.GetRecordId(GuidConverter.GuidToGUID(recordGuid));
            GC.KeepAlive(this);
            record = this.GetDbObject(recordID);
            return record;
        }

        public virtual DbRecord GetDbObject(uint recordID)
        {
            DbRecord dbRecord = null;
            dbRecord = null;
            DbRecord result;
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
        /// Without a session this returns an empty list, never null. No sort keys are applied.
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

        /// <summary>
        /// The time of day is dropped and the range spans one whole day. For 14:30 on a given day,
        /// the range runs from 00:00 that day to 00:00 the next. The rebuilt date has
        /// DateTimeKind.Unspecified whatever kind was passed in.
        /// </summary>
        public virtual List<uint> QueryByDate(DateTime time)
        {
            List<uint> fileIds;
            time = new DateTime(time.Year, time.Month, time.Day);
            TimeSpan days = new TimeSpan(1, 0, 0, 0);
            DateTime endTime = time + days;
            fileIds = this.QueryByDate(time, endTime);
            return fileIds;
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
        /// The name is handed to native code as an unmanaged copy, which is disposed once the
        /// native call returns.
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

        public void RaiseEvent(AssetDbChangedEventArgs e)
        {
            this.raise_AssetDbChanged(this, e);
        }

        private void SortInPlace(ResultsArray recordIds, DbRecordSortKey level1SortKey, DbRecordSortOrder level1SortOrder, DbRecordSortKey level2SortKey, DbRecordSortOrder level2SortOrder)
        {
        }

        /// <summary>
        /// Finalization is suppressed because the native wrapper has already been released here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
