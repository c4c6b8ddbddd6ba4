using System;
using System.Collections.Generic;
using SmartMovie;

namespace PelriTro
{
    /// <summary>
    /// One view of an open document at a version. While Changed has handlers it hears of every
    /// change through the document's notification manager (Changed is raised on the notification
    /// thread); Refresh moves it to the latest version and updates the objects it handed out.
    /// </summary>
    unsafe public class CVersionedDocument : IDocument, IDocumentInstance, INotificationClient
    {
        private static int _lastInstanceId;

        private readonly DocumentHandle _document;
        private readonly uint _documentId;
        private readonly uint _instanceId;
        private uint _version;
        private uint _latestVersion;
        private bool _invalid;
        private List<ObjectChangedInfo> _pendingChanges = new List<ObjectChangedInfo>();
        /// <summary>
        /// The objects handed out, held weakly, so Refresh can tell them of their changes.
        /// </summary>
        private readonly Dictionary<NGID, WeakReference> _objects = new Dictionary<NGID, WeakReference>();

        private EventHandler<DocumentChangedEventArgs> _changed;

        /// <summary>
        /// The first handler registers this view with the notification manager, the last one
        /// removed unregisters it, so views nobody listens to are not kept.
        /// </summary>
        public event EventHandler<DocumentChangedEventArgs> Changed
        {
            add
            {
                lock (_objects)
                {
                    NotificationManager manager = NotificationManager.ManagerByDocId(_documentId);
                    if (_changed == null && manager != null && !_invalid)
                    {
                        manager.RegisterClient(this);
                    }
                    _changed += value;
                }
            }
            remove
            {
                lock (_objects)
                {
                    _changed -= value;
                    NotificationManager manager = NotificationManager.ManagerByDocId(_documentId);
                    if (_changed == null && manager != null)
                    {
                        manager.UnregisterClient(this);
                    }
                }
            }
        }

        public CVersionedDocument(DocumentHandle document)
        {
            _document = document;
            _documentId = NativeDocument->Object.Id;
            _instanceId = (uint)System.Threading.Interlocked.Increment(ref _lastInstanceId);
            _version = _latestVersion = NativeDocument->Object.Version;
        }

        private CNGDocument* NativeDocument
        {
            get
            {
                return Module1.ResolveNgDocument(_document.Obj());
            }
        }

        public bool IsValid
        {
            get
            {
                return !_invalid && (bool)_document;
            }
        }

        public uint DocumentId
        {
            get
            {
                return _documentId;
            }
        }

        public uint InstanceId
        {
            get
            {
                return _instanceId;
            }
        }

        public uint DocumentVersion
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// The sequence: the id with an empty path.
        /// </summary>
        public ID RootObjectId
        {
            get
            {
                return new NGID(_documentId);
            }
        }

        /// <summary>
        /// Null when the document is no longer valid or holds no object with the id.
        /// </summary>
        public IObjectSnapshot GetObject(ID objectId)
        {
            NGID id = NGID.FromID(objectId);
            if (!IsValid || id.IsInvalid() || id.DocId != _documentId)
            {
                return null;
            }
            ngObject obj;
            lock (_objects)
            {
                WeakReference existing;
                obj = _objects.TryGetValue(id, out existing) ? existing.Target as ngObject : null;
                if (obj == null)
                {
                    using (RtObjectHandle found = new RtObjectHandle())
                    {
                        if (!Module1.FindObject(NativeDocument, id.ObjPath, found.GetHandle()))
                        {
                            return null;
                        }
                        obj = new ngObject(id, found.GetHandle());
                    }
                    _objects[id] = new WeakReference(obj);
                }
            }
            return new CMasterObjectSnapshot(this, obj);
        }

        /// <summary>
        /// Moves this view to the latest version: the objects handed out are told of their changes
        /// and the changes since the last Refresh are returned.
        /// </summary>
        public List<ObjectChangedInfo> Refresh()
        {
            List<ObjectChangedInfo> changes;
            lock (_objects)
            {
                changes = _pendingChanges;
                _pendingChanges = new List<ObjectChangedInfo>();
                _version = _latestVersion;
                foreach (ObjectChangedInfo change in changes)
                {
                    WeakReference existing;
                    ngObject obj = _objects.TryGetValue((NGID)change.ObjectId, out existing) ? existing.Target as ngObject : null;
                    if (obj != null && IsValid)
                    {
                        using (RtObjectHandle found = new RtObjectHandle())
                        {
                            bool exists = Module1.FindObject(NativeDocument, ((NGID)change.ObjectId).ObjPath, found.GetHandle());
                            obj.ObjectChanged(found.GetHandle(), exists ? eObjectChangeType.ObjectChange_Modified : eObjectChangeType.ObjectChange_Deleted, null);
                            if (!exists)
                            {
                                _objects.Remove((NGID)change.ObjectId);
                            }
                        }
                    }
                }
            }
            return changes;
        }

        public void NotifyChanged(uint version, DocumentChangeType type, List<ObjectChangedInfo> changeList)
        {
            lock (_objects)
            {
                _latestVersion = version;
                _pendingChanges.AddRange(changeList);
            }
            EventHandler<DocumentChangedEventArgs> handler = _changed;
            if (handler != null)
            {
                handler(this, new CDocumentChangedEventArgs(version, type, changeList));
            }
        }

        /// <summary>
        /// The document was closed: this view stops hearing of changes and reports itself invalid.
        /// </summary>
        public void Invalidate()
        {
            _invalid = true;
            NotificationManager manager = NotificationManager.ManagerByDocId(_documentId);
            if (manager != null)
            {
                manager.UnregisterClient(this);
            }
        }
    }
}
