/*
 * Works in the background, refreshing the thumbnails of queued LibraryItemControls and, when none
 * are queued, pre-building thumbnail caches for database records. The constructor subscribes to
 * database changes and hands RenderThreadProc to IThreadManager. AddRender and RemoveRender share
 * the queue with that procedure under one lock. A complete flag skips cache scans until a database
 * change clears it. ShutDown sets a stop flag, after which the procedure does nothing and returns
 * false.
 */
using System;
using System.Collections.Generic;

namespace SmartMovie
{
    public class LibraryThumbnailManager : ILibraryThumbnailManager, IPublicInterface
    {
        /// <summary>
        /// Left set only by a cache pass that built nothing; cleared by any database change.
        /// </summary>
        private bool _isComplete = false;

        private bool _stop = false;

        public string Description
        {
            get
            {
                return "LibraryThumbnailManager";
            }
        }

        /// <summary>
        /// A first-in, first-out queue of controls with no duplicates.
        /// </summary>
        List<LibraryItemControl> _renderList = new List<LibraryItemControl>();

        object _lock = new object();

        public LibraryThumbnailManager()
        {
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            db.AssetDbChanged += Db_AssetDbChanged;
            StartThread();
        }

        private void Db_AssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            _isComplete = false;
        }

        public void ShutDown()
        {
            _stop = true;
        }

        public void AddRender(LibraryItemControl item)
        {
            lock (_lock)
            {
                if (!_renderList.Contains(item))
                {
                    _renderList.Add(item);
                }
            }
        }

        public void RemoveRender(LibraryItemControl item)
        {
            lock (_lock)
            {
                if (_renderList.Contains(item))
                {
                    _renderList.Remove(item);
                }
            }
        }

        bool RenderThreadProc()
        {
            if(_stop)
            {
                return false;
            }
            LibraryItemControl itemControl = null;
            lock (_lock)
            {
                if (_renderList.Count > 0)
                {
                    // The item is taken from the front inside the lock, and RefreshImg runs after
                    // the lock is released, so AddRender is not blocked while an image refreshes.
                    itemControl = _renderList[0];
                    _renderList.RemoveAt(0);
                }
            }
            if (itemControl != null)
            {
                itemControl.RefreshImg();
            }
            else
            {
                TryCreateThumbCache();
            }
            return true;
        }

        /// <summary>
        /// Stops after the first record whose cache it actually builds and resumes the scan on a
        /// later idle call; only a full pass that builds nothing leaves the complete flag set. The
        /// flag is set before the records are read, so a change during the pass clears it again.
        /// </summary>
        private void TryCreateThumbCache()
        {
            if(_isComplete)
            {
                return;
            }
            _isComplete = true;
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            IThumbnailLoader loader = PublicInterface.Get<IThumbnailLoader>();
            // Each call reads the record IDs again and starts from the first record.
            var recordIDs = db.Query("select recordid from MainRecords;");
            ThumbnailQueryStruct queryStruct = new ThumbnailQueryStruct();
            queryStruct.FaceID = -1;
            queryStruct.MarkIn = 0;
            queryStruct.ColorSpace = ThumbnailColorSpace.BGR;

            bool isRendered = false;

            foreach (uint recordID in recordIDs)
            {
                queryStruct.RecordID = recordID;
                isRendered = loader.TryCreateThumbCache(queryStruct);
                if(isRendered)
                {
                    _isComplete = false;
                    return;
                }
            }
        }

        public void StartThread()
        {
            IThreadManager threadManager = PublicInterface.Get<IThreadManager>();
            threadManager.Create(RenderThreadProc, 10);
        }
    }
}
