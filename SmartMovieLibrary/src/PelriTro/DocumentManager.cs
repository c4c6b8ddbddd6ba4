/*
 * Keeps one manager per process that tracks the engine documents it opened, keyed by document id,
 * each with its handle, temporary flag and notification manager. OpenDocument registers the
 * documents that NewSequenceDocument and NewCutDocument create. GetDocument wraps an open document
 * in a new versioned instance and records it weakly under the calling thread. CloseDocument
 * invalidates every recorded instance of that id on any thread, then disposes the entry's
 * notification manager and handle. Both dictionaries are guarded by locking the manager itself,
 * and Shutdown stops Instance from building another manager before it closes every open document
 * through Dispose.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using SmartMovie;

namespace PelriTro
{
    unsafe public partial class DocumentManager : IDocumentManager , IDisposable
    {
        /// <summary>
        /// The manager that Instance hands out; it is null until the first call and again after
        /// Shutdown.
        /// </summary>
        private static DocumentManager _instance = null;
        /// <summary>
        /// Once Shutdown sets this, Instance returns null instead of building a new manager.
        /// </summary>
        private static bool _shutDown = false;

        /// <summary>
        /// DocumentEntry is a value type, so a changed entry has to be stored back into the
        /// dictionary, as SaveDocument does.
        /// </summary>
        private Dictionary<uint, DocumentEntry> _openDocs;
        /// <summary>
        /// Holds the handed-out instances weakly so that tracking them does not keep them alive;
        /// CloseDocument reads them only to invalidate the ones still alive.
        /// </summary>
        private Dictionary<DocumentKey, List<WeakReference>> _documentInstances;

        /// <summary>
        /// Default struct equality compares both fields, so the same document opened on two threads
        /// gets two separate instance lists.
        /// </summary>
        private struct DocumentKey
        {
            public int threadId;
            public int docId;
        }


        public DocumentManager()
        {
            _openDocs = new Dictionary<uint, DocumentEntry>();
            _documentInstances = new Dictionary<DocumentKey, List<WeakReference>>();

            Thread currentThread = Thread.CurrentThread;
            // Passes the creating thread's UI culture to the engine as an LCID.
            Module1.SetUILanguage(currentThread.CurrentUICulture.LCID);
            System.GC.KeepAlive(this);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
        }

        private void DisposeManaged()
        {
            lock (this)
            {
                // The ids are copied first because CloseDocument removes entries from _openDocs,
                // and changing a dictionary while enumerating its Keys throws. The monitor is
                // reentrant, so CloseDocument's own lock on this is taken again without blocking.
                List<uint> docids = new List<uint>();
                foreach (uint docid in _openDocs.Keys)
                {
                    docids.Add(docid);
                }
                foreach(uint docid in docids)
                {
                    CloseDocument(docid);
                }
                // After this any method that reaches the dictionaries throws, so the manager
                // cannot be used once it is disposed.
                _openDocs = null;
                _documentInstances = null;
            }
        }

        /// <summary>
        /// Records doc under the current thread and its document id. Returns false without adding
        /// when a live instance with the same InstanceId is already listed there. Collected
        /// references are skipped but stay in the list.
        /// </summary>
        bool AddDocument(IDocumentInstance doc)
        {
            lock (this)
            {
                DocumentKey docKey;
                docKey.threadId = Thread.CurrentThread.ManagedThreadId;
                // Cast to int so that it compares the same way as the (int)documentId test in
                // CloseDocument.
                docKey.docId = (int)doc.DocumentId;

                List<WeakReference> instList = null;
                if (!_documentInstances.TryGetValue(docKey, out instList))
                {
                    instList = new List<WeakReference>();
                    _documentInstances.Add(docKey, instList);
                }
                else
                {
                    foreach (WeakReference weak in instList)
                    {
                        IDocumentInstance item = (IDocumentInstance)weak.Target;
                        if (item == null)
                        {
                            continue;
                        }
                        if (item.InstanceId == doc.InstanceId)
                        {
                            return false;
                        }
                    }
                }
                instList.Add(new WeakReference(doc));
                return true;
            }
        }

        /// <summary>
        /// Returns a new CVersionedDocument only when the id is open and the engine still resolves
        /// its handle to a document; otherwise it returns null.
        /// </summary>
        public virtual IDocument GetDocument(uint documentId)
        {
            lock (this)
            {
                DocumentHandle inst;

                DocumentEntry entry;
                if (_openDocs.TryGetValue(documentId, out entry))
                {
                    inst = entry._document;
                    if (inst != null && Module1.ResolveNgDocument(inst.Obj()) != null)
                    {
                        CVersionedDocument doc = new CVersionedDocument(inst);
                        AddDocument(doc);
                        System.GC.KeepAlive(this);
                        return doc;
                    }
                    else
                    {
                        System.GC.KeepAlive(this);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Registers a document the engine made: its handle, its notification manager and its
        /// entry, and frees the memory object it came in. Returns the document id.
        /// </summary>
        private uint OpenDocument(ObjectMemoryHandle* document, bool isTemp)
        {
            DocumentEntry entry;
            // The handle is built from the memory object first, because the notification manager
            // is built from the handle and the document id is read from it. Only after that is the
            // memory object freed.
            entry._document = new DocumentHandle(document);
            entry._isTemp = isTemp;
            entry._notificationManager = new NotificationManager(entry._document);
            Module1.FreeObjectMemory(document, 1U);
            uint docId = entry._notificationManager.GetDocumentId();
            // Only the dictionary insert is locked. Add throws if the engine reports an id that is
            // already open.
            lock (this)
            {
                _openDocs.Add(docId, entry);
            }
            return docId;
        }

        public virtual uint NewSequenceDocument(uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat, string tempName)
        {
            // Sequence documents always start out temporary.
            return OpenDocument(Module1.NewSequenceDocument(tempName, trackCount, videoFormat, audioFormat), true);
        }

        /// <summary>
        /// A new document holding the parts of the given one inside the cut ranges; 0 when that
        /// document is not open.
        /// </summary>
        public virtual uint NewCutDocument(string tempName, uint documentID, List<CutClipPos> cutClipPos)
        {
            DocumentHandle source = GetDocumentObject(documentID);
            if (source == null)
            {
                // 0 is the not-open result here; the source document is not locked while the cut
                // is made.
                return 0;
            }
            return OpenDocument(Module1.NewCutDocument(tempName, Module1.ResolveNgDocument(source.Obj()), cutClipPos), true);
        }

        /// <summary>
        /// Writes the document to the file; from then on it is temporary as isTemporary says.
        /// </summary>
        public virtual bool SaveDocument(uint documentId, string filePath, bool isTemporary)
        {
            lock (this)
            {
                DocumentEntry entry;
                // Save runs only for an open id, because || stops at the first true test. A failed
                // save leaves the temporary flag as it was.
                if (!_openDocs.TryGetValue(documentId, out entry) || !Module1.ResolveNgDocument(entry._document.Obj())->Object.Save(filePath, false))
                {
                    return false;
                }
                entry._isTemp = isTemporary;
                // Writes the changed copy back, since entry is a struct.
                _openDocs[documentId] = entry;
                return true;
            }
        }

        public virtual bool SaveDocument_VSP(uint documentId, string filePath)
        {
            DocumentHandle document = GetDocumentObject(documentId);
            // Saves with the engine flag set to true, and leaves the temporary flag unchanged.
            return document != null && Module1.ResolveNgDocument(document.Obj())->Object.Save(filePath, true);
        }

        /// <summary>
        /// Invalidates every view of the document, stops its notifications and releases it.
        /// </summary>
        public virtual bool CloseDocument(uint documentId)
        {
            lock (this)
            {
                DocumentEntry entry;
                if (!_openDocs.TryGetValue(documentId, out entry))
                {
                    return false;
                }
                // The entry is removed before teardown, so GetDocument and GetDocumentObject no
                // longer find the id while its instances are being invalidated.
                _openDocs.Remove(documentId);
                // Keys are collected and removed after the loop, because removing from
                // _documentInstances while enumerating it throws.
                List<DocumentKey> keys = new List<DocumentKey>();
                foreach (KeyValuePair<DocumentKey, List<WeakReference>> instances in _documentInstances)
                {
                    if (instances.Key.docId == (int)documentId)
                    {
                        keys.Add(instances.Key);
                        foreach (WeakReference weak in instances.Value)
                        {
                            IDocumentInstance item = (IDocumentInstance)weak.Target;
                            if (item != null)
                            {
                                item.Invalidate();
                            }
                        }
                    }
                }
                keys.ForEach(key => _documentInstances.Remove(key));
                // The notification manager is disposed before the handle it was built from.
                entry._notificationManager.Dispose();
                entry._document.Dispose();
                return true;
            }
        }

        public static DocumentManager Instance()
        {
            // Locked, so two threads asking first still build one manager between them.
            lock (typeof(DocumentManager))
            {
                if (_instance == null && !_shutDown)
                {
                    _instance = new DocumentManager();
                }
                return _instance;
            }
        }

        public static void Shutdown()
        {
            // The flag is set and the instance cleared before disposal, so an Instance() call made
            // while closing documents gets null rather than a fresh manager or the one closing.
            _shutDown = true;
            DocumentManager instance = _instance;
            _instance = null;
            if (instance != null)
            {
                instance.Dispose();
            }
        }

        public virtual string Description
        {
            get
            {
                return "Engine IDocumentInstance Manager";
            }
        }

        /// <summary>
        /// Hands the progress arguments to the subscribers of CreateFilesProgress.
        /// </summary>
        public void NotifyCreateFilesProgress(ref CreateProgressEventArgs args)
        {
            raise_CreateFilesProgress(args);
        }


        /// <summary>
        /// Returns the shared handle itself, not a new wrapper; the result is null when the id is
        /// not open.
        /// </summary>
        public DocumentHandle GetDocumentObject(uint docId)
        {
            lock (this)
            {
                DocumentEntry entry;
                if (_openDocs.TryGetValue(docId, out entry))
                {
                    return entry._document;
                }
                else
                {
                    return null;
                }
            }
        }

        // custom event invoker 
        protected virtual void raise_CreateFilesProgress(CreateProgressEventArgs args) {
            // Copied to a local so that a handler removed after the null check cannot leave a null
            // delegate to call.
            CreateProgressEventHandler eh = CreateFilesProgressEvent;
            if (eh != null) {
                eh(args);
            }
        }

        private CreateProgressEventHandler CreateFilesProgressEvent;

        // custom event accessor
        public virtual event CreateProgressEventHandler CreateFilesProgress {
            // On an instance method, Synchronized locks the manager itself, which is the same
            // monitor the lock(this) blocks use.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                CreateFilesProgressEvent = (CreateProgressEventHandler)System.Delegate.Combine(CreateFilesProgressEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                CreateFilesProgressEvent = (CreateProgressEventHandler)System.Delegate.Remove(CreateFilesProgressEvent, value);
            }
        }
    }
}
