using System;
using System.Collections.Generic;

using System.Threading;

namespace PelriTro
{
    unsafe public partial class DocumentManager : IDocumentManager , IDisposable
    {
        /// <summary>
        /// Lazily created by Instance() and cleared by Shutdown(); all threads share this one
        /// manager.
        /// </summary>
        private static DocumentManager _instance = null;
        /// <summary>
        /// Once set, Instance() never builds a new manager and returns null from then on.
        /// </summary>
        private static bool _shutDown = false;

        private Dictionary<uint, DocumentEntry> _openDocs;
        /// <summary>
        /// Weak references to the views handed out, kept per thread and document. Collected entries
        /// are skipped but never pruned, so a list only grows.
        /// </summary>
        private Dictionary<DocumentKey, List<WeakReference>> _documentInstances;

        /// <summary>
        /// The managed thread id is part of the key, so each thread tracks its own views of the
        /// same document.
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
            // The engine's UI language comes from the UI culture of the thread that constructs the
            // manager.
            int tmp = currentThread.CurrentUICulture.LCID;
            Module1.SetUILanguage(tmp);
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
                // Keys are copied first, because enumerating the dictionary directly would throw
                // if closing a document changed it.
                List<uint> docids = new List<uint>();
                foreach (uint docid in _openDocs.Keys)
                {
                    docids.Add(docid);
                }
                foreach(uint docid in docids)
                {
                    CloseDocument(docid);
                }
                // After disposal both maps are null, so any later GetDocument, GetDocumentObject
                // or AddDocument call throws NullReferenceException.
                _openDocs = null;
                _documentInstances = null;
            }
        }

        /// <summary>
        /// Returns false when this thread already holds a live view with the same InstanceId for
        /// the document. Otherwise it registers the view weakly and returns true.
        /// </summary>
        bool AddDocument(IDocumentInstance doc)
        {
            lock (this)
            {
                DocumentKey docKey;
                docKey.threadId = (int)Thread.CurrentThread.ManagedThreadId;
                // An unchecked cast: ids above int.MaxValue become negative but stay distinct
                // keys.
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

        public virtual IDocument GetDocument(uint documentId)
        {
            lock (this)
            {
                DocumentHandle inst;

                DocumentEntry entry;
                if (_openDocs.TryGetValue(documentId, out entry))
                {
                    inst = entry._document;
                    // A view is built only while the handle still resolves to an engine document.
                    // Otherwise the result is null, the same as for an unknown id.
                    if (inst != null && Module1.ResolveNgDocumentAlt(inst.Obj()) != null)
                    {
                        CVersionedDocument doc = new CVersionedDocument(inst);
                        // The result is ignored, so the new view is returned even when an instance
                        // with the same InstanceId is already registered.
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


        public static DocumentManager Instance()
        {
            if (_instance == null && !_shutDown)
            {
                _instance = new DocumentManager();
            }
            return _instance;
        }

        public static void Shutdown()
        {
            // The flag is set before disposal, so an Instance() call made while closing documents
            // cannot create a fresh manager.
            _shutDown = true;
            if (_instance != null)
            {
                _instance.Dispose();
            }
            _instance = null;
        }

        public virtual string Description
        {
            get
            {
                return "Engine IDocumentInstance Manager";
            }
        }

        public void NotifyCreateFilesProgress(ref CreateProgressEventArgs args)
        {
            raise_CreateFilesProgress(args);
        }


        /// <summary>
        /// Returns the raw handle without the resolve check that GetDocument performs.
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
        protected virtual void raise_CreateFilesProgress(CreateProgressEventArgs value0) {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            CreateProgressEventHandler eh = null;
            eh = CreateFilesProgressEvent;
            if (eh != null) {
                eh(value0);
            }
        }

        private CreateProgressEventHandler CreateFilesProgressEvent;

        // custom event accessor
        public virtual event CreateProgressEventHandler CreateFilesProgress {
            // Synchronized on an instance method locks on this, the same monitor the other methods
            // use. Subscribing therefore waits while a document call holds it.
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
