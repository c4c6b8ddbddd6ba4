using System;

using System.Threading;
using System.Collections.Generic;
using SmartMovie;

namespace PelriTro
{
    /// <summary>
    /// This class tracks all weak references to managed external interfaces.
    /// We can get all references when we are shutting down and dispose all interfaces properly.
    /// </summary>
    unsafe public abstract class CExternalInterface : IDisposable
    {
        /// <summary>
        /// Captured on the constructing thread, which is reported as the owner.
        /// </summary>
        private int _threadId = Thread.CurrentThread.ManagedThreadId;
        private bool _invalid = false;
        private ulong _index = 0;

        /// <summary>
        /// Only flips the flag read by Valid; nothing is disposed or untracked.
        /// </summary>
        public void Invalidate()
        {
            _invalid = true;
        }

        public virtual ulong Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        public CExternalInterface()
        {
            lock (_interfaces)
            {
                // The Index setter is virtual, so an override runs here before the derived
                // constructor body.
                Index = _interfaces.Add(new WeakReference(this));
            }
        }

        /// <summary>
        /// Weak references let tracked interfaces be collected; Shutdown reaches only those still
        /// alive.
        /// </summary>
        private static IndexedInstanceTracker<WeakReference> _interfaces = new IndexedInstanceTracker<WeakReference>();

        public static void Shutdown()
        {
            lock (_interfaces)
            {
                // Each Dispose re-enters this lock, because Monitor is reentrant, and removes its
                // own entry while this loop is running.
                foreach (WeakReference wr in _interfaces)
                {
                    CExternalInterface itf = wr.Target as CExternalInterface;
                    if (itf != null)
                    {
                        itf.Dispose();
                    }
                }
                // Also drops entries whose targets were already collected.
                _interfaces.Clear();
            }
        }

        protected int GetOwningThreadId()
        {
            return _threadId;
        }

        public virtual bool Valid
        {
            get
            {
                return !_invalid;
            }
        }

        /// <summary>
        /// Throws once this interface is no longer valid, so nothing reads past the life of its
        /// backing; true otherwise.
        /// </summary>
        protected virtual bool CheckState()
        {
            if (!Valid)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            return true;
        }

        // the part of Dispose() that only executes during explicitly triggered disposal of resources
        private void DisposeManaged()
        {
            DisposeUnmanaged();
        }

        // the part of Dispose() that only executes during explicitly triggered disposal of resources or garbage collector triggered finalization of references
        private void DisposeUnmanaged()
        {
            lock (_interfaces)
            {
                _interfaces.Remove(_index);
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DisposeManaged();
            else
                DisposeUnmanaged();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
