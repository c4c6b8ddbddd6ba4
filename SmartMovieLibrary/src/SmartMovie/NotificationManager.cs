/*
 * Passes native document change notifications to managed clients. Each manager keeps its own
 * document handle, advises the document for state changes and registers itself weakly in a static
 * map keyed by document id. DocStateNotify finds the manager for an incoming change, and
 * NotifyChange queues the change and wakes one shared background thread started by
 * InitializeNotify. That thread empties each live manager's queue one entry at a time. For each
 * entry it collects the changed objects through ObjectChangedCallback and hands them to a snapshot
 * of the clients. Dispose unadvises and unregisters; ShutdownNotify stops the thread.
 */
namespace SmartMovie
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using PelriTro;
    using vfcore;

    public partial class NotificationManager : IObjectChangedCallback, IDisposable
    {
        /// <summary>
        /// Kept free of duplicates by reference equality and guarded by locking the list itself.
        /// </summary>
        private List<INotificationClient> _clients;

        /// <summary>
        /// Queue of pending changes, oldest first. Its lock also guards _uStateRegID, so no change
        /// can be queued after Unadvise.
        /// </summary>
        private List<DocumentChangeEntry> _documentChangesBuffer;

        private DocumentChangeEntry _previousChangeEntry;

        /// <summary>
        /// Replaced before each enumeration, so every client list holds only the objects of one
        /// change.
        /// </summary>
        private List<ObjectChangedInfo> _changeList;

        /// <summary>
        /// Advise registration id. uint.MaxValue means notifications have stopped, and NotifyChange
        /// then drops incoming changes.
        /// </summary>
        private uint _uStateRegID;

        private readonly DocumentHandle _cpDocument;

        /// <summary>
        /// Weak references keep the registry from holding managers alive. Collected entries are
        /// removed when ManagerByDocId or DocStateNotify finds them. A later manager for the same
        /// document id replaces the earlier entry.
        /// </summary>
        private static Dictionary<uint, WeakReference> _notificationManagers = new Dictionary<uint, WeakReference>();

        /// <summary>
        /// Auto-reset: several Sets before the thread wakes count as one, which is why each wake-up
        /// empties every queue.
        /// </summary>
        private static AutoResetEvent _notifyEvent = new AutoResetEvent(false);

        /// <summary>
        /// Manual-reset, so once set it stays set. It is first in the wait array, and WaitAny
        /// reports the lowest signalled index, so cancel wins when both events are set.
        /// </summary>
        private static ManualResetEvent _cancelEvent = new ManualResetEvent(false);

        private static Thread _notifyThread;

        /// <summary>
        /// Takes its own handle of the document, asks the document for its state notifications
        /// and registers under the document id.
        /// </summary>
        public unsafe NotificationManager(DocumentHandle document)
        {
            this._clients = new List<INotificationClient>();
            this._documentChangesBuffer = new List<DocumentChangeEntry>();
            this._changeList = new List<ObjectChangedInfo>();
            // A separate handle means the caller may dispose its own handle without affecting this
            // manager.
            this._cpDocument = new DocumentHandle(document.Obj());
            // The id is kept for the Unadvise in DestroyManager.
            this._uStateRegID = Module1.ResolveNgDocument(this._cpDocument.Obj())->Object.Advise();
            lock (NotificationManager._notificationManagers)
            {
                NotificationManager._notificationManagers[this.GetDocumentId()] = new WeakReference(this);
            }
        }

        public unsafe uint GetDocumentId()
        {
            return Module1.ResolveNgDocument(this._cpDocument.Obj())->Object.Id;
        }

        /// <summary>
        /// Each wake-up drains the queued changes of every live manager, until the cancel event.
        /// </summary>
        private static void NotifyClientThreadProc()
        {
            WaitHandle[] events = new WaitHandle[] { NotificationManager._cancelEvent, NotificationManager._notifyEvent };
            // The loop ends only when WaitAny returns index 0, the cancel event.
            while (WaitHandle.WaitAny(events) != 0)
            {
                // Live managers are collected under the lock and notified outside it, so
                // DocStateNotify is not blocked while clients run.
                List<NotificationManager> managers = new List<NotificationManager>();
                lock (NotificationManager._notificationManagers)
                {
                    foreach (WeakReference weakRefManager in NotificationManager._notificationManagers.Values)
                    {
                        NotificationManager manager = weakRefManager.Target as NotificationManager;
                        if (manager != null)
                        {
                            managers.Add(manager);
                        }
                    }
                }
                foreach (NotificationManager manager in managers)
                {
                    // Each call handles one queued change, repeating until the queue is empty.
                    while (manager.NotifyClients())
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The document lists the objects of the change through ObjectChangedCallback, then every
        /// client gets the list with the change's version and reason.
        /// </summary>
        private unsafe void NotifyClients(INotificationClient[] clients, ref DocumentChangeEntry change)
        {
            this._changeList = new List<ObjectChangedInfo>();
            Module1.EnumObjectChanges((CPNGObject*)change.RootObject.GetHandle(), this);
            // The root handle taken in NotifyChange is released after enumeration and before the
            // clients are called.
            change.RootObject.Dispose();
            foreach (INotificationClient client in clients)
            {
                client.NotifyChanged(change.Version, (DocumentChangeType)change.Reason, this._changeList);
            }
        }

        /// <summary>
        /// Stops the state notifications and leaves the registry.
        /// </summary>
        private unsafe void DestroyManager()
        {
            lock (this._documentChangesBuffer)
            {
                // Setting uint.MaxValue afterwards makes a second call skip Unadvise. A document
                // handle that is already gone is not touched.
                if (this._uStateRegID != uint.MaxValue && (bool)this._cpDocument)
                {
                    Module1.ResolveNgDocument(this._cpDocument.Obj())->Object.Unadvise(this._uStateRegID);
                }
                this._uStateRegID = uint.MaxValue;
            }
            lock (NotificationManager._notificationManagers)
            {
                NotificationManager._notificationManagers.Remove(this.GetDocumentId());
            }
        }

        public static NotificationManager ManagerByDocId(uint documentId)
        {
            NotificationManager manager = null;
            lock (NotificationManager._notificationManagers)
            {
                WeakReference weakRefManager;
                if (NotificationManager._notificationManagers.TryGetValue(documentId, out weakRefManager))
                {
                    // Returns null when the id is unknown or its manager has been collected; a
                    // collected entry is removed as well.
                    manager = (NotificationManager)weakRefManager.Target;
                    if (manager == null)
                    {
                        NotificationManager._notificationManagers.Remove(documentId);
                    }
                }
            }
            return manager;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool NotifyChange(uint uDocVersion, uint uReason, CPNGObject* DocRoot)
        {
            lock (this._documentChangesBuffer)
            {
                if (this._uStateRegID == uint.MaxValue)
                {
                    // Changes that arrive after DestroyManager are dropped but still reported as
                    // handled.
                    return true;
                }
                DocumentChangeEntry changeEntry = default(DocumentChangeEntry);
                changeEntry.RootObject = new NgObjectHandle();
                // Takes its own handle to the root so it stays valid until the notify thread
                // processes the entry.
                changeEntry.RootObject.op_Assign(DocRoot);
                changeEntry.Version = uDocVersion;
                changeEntry.Reason = uReason;
                this._documentChangesBuffer.Add(changeEntry);
            }
            // Signalled after the lock is released; the thread handles the entry later.
            NotificationManager._notifyEvent.Set();
            return true;
        }

        public void RegisterClient(INotificationClient client)
        {
            lock (this._clients)
            {
                // A client that is already registered is not added twice.
                foreach (INotificationClient registeredClient in this._clients)
                {
                    if (object.ReferenceEquals(registeredClient, client))
                    {
                        return;
                    }
                }
                this._clients.Add(client);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool UnregisterClient(INotificationClient client)
        {
            lock (this._clients)
            {
                foreach (INotificationClient registeredClient in this._clients)
                {
                    if (object.ReferenceEquals(registeredClient, client))
                    {
                        this._clients.Remove(client);
                        return true;
                    }
                }
                return false;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe virtual bool ObjectChangedCallback(uint* plzObjPath, CPNGObject* cpObject, eObjectChangeType ctype)
        {
            // Changes reported after the document handle is gone are ignored.
            if (!(bool)this._cpDocument)
            {
                return true;
            }
            // Each changed object is identified by the document id together with its object path.
            this._changeList.Add(new ObjectChangedInfo { ObjectId = new NGID(this.GetDocumentId(), plzObjPath), ChangeType = ConvertTypes.Convert(ctype) });
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool DocStateNotify(uint dwDocumentID, uint uDocVersion, uint uReason, CPNGObject* DocRoot, CPObjectMemory* cpUserData)
        {
            NotificationManager nManager = null;
            lock (NotificationManager._notificationManagers)
            {
                WeakReference weakRefManager;
                // An unknown document id is acknowledged without any work.
                if (!NotificationManager._notificationManagers.TryGetValue(dwDocumentID, out weakRefManager))
                {
                    return true;
                }
                nManager = (NotificationManager)weakRefManager.Target;
                if (nManager == null)
                {
                    NotificationManager._notificationManagers.Remove(dwDocumentID);
                    return true;
                }
            }
            // Called outside the registry lock so queuing never holds it.
            return nManager.NotifyChange(uDocVersion, uReason, DocRoot);
        }

        public static void InitializeNotify()
        {
            // Must run before queued changes are delivered. As a background thread it does not
            // keep the process alive.
            NotificationManager._notifyThread = new Thread(new ThreadStart(NotificationManager.NotifyClientThreadProc));
            NotificationManager._notifyThread.Name = "PCLS Notification Manager";
            NotificationManager._notifyThread.IsBackground = true;
            NotificationManager._notifyThread.Start();
        }

        public static void ShutdownNotify()
        {
            // The thread ends at its next wait, after finishing the pass it is in; the thread is
            // not joined.
            NotificationManager._cancelEvent.Set();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool NotifyClients()
        {
            INotificationClient[] clients = null;
            DocumentChangeEntry theChange;
            lock (this._documentChangesBuffer)
            {
                if (this._documentChangesBuffer.Count == 0)
                {
                    return false;
                }
                // Only the oldest entry is removed, so changes reach clients in the order they
                // arrived.
                theChange = this._documentChangesBuffer[0];
                this._documentChangesBuffer.RemoveAt(0);
            }
            lock (this._clients)
            {
                // Clients are copied into a snapshot, so registering or unregistering during
                // delivery does not affect this pass.
                clients = new INotificationClient[this._clients.Count];
                this._clients.CopyTo(clients);
            }
            this.NotifyClients(clients, ref theChange);
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DestroyManager();
                }
                finally
                {
                    // The document handle is disposed even when DestroyManager throws.
                    this._cpDocument.Dispose();
                }
            }
            else
            {
                this.FinalizeManager();
            }
        }

        private void FinalizeManager()
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
