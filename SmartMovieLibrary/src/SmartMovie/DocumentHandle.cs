using System;
using System.Runtime.InteropServices;

namespace SmartMovie
{
    /// <summary>
    /// Owns one native memory object holding an open engine document, registered with
    /// DisposableInstanceTracker for as long as it is alive.
    /// </summary>
    public class DocumentHandle : CDisposableInstance, IDisposable
    {
        private unsafe ObjectMemoryHandle* _t;

        /// <summary>
        /// Takes its own reference to the document the given memory object holds.
        /// </summary>
        public unsafe DocumentHandle(ObjectMemoryHandle* document)
        {
            DisposableInstanceTracker.AddInstance(this);
            _t = Module1.NewHandle<ObjectMemoryHandle>();
            Module1.AssignObjectMemory(_t, document);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Null once the handle is disposed.
        /// </summary>
        public unsafe ObjectMemoryHandle* Obj()
        {
            return _t;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe implicit operator bool(DocumentHandle Other)
        {
            return Other._t != null && Module1.ResolveNgDocument(Other._t) != null;
        }

        private unsafe void Release()
        {
            DisposableInstanceTracker.RemoveInstance(this);
            ObjectMemoryHandle* t = _t;
            _t = null;
            if (t != null)
            {
                Module1.FreeObjectMemory(t, 1U);
            }
            GC.KeepAlive(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Release();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
