/*
 * Owns one native object reference for the lifetime of the handle. The constructor allocates it
 * and registers the handle with DisposableInstanceTracker. Both Dispose paths release it.
 * op_Assign points it at another object, and the bool conversion tells whether it currently holds
 * one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using vfcore;

namespace SmartMovie
{
    public class NgObjectHandle : CDisposableInstance, IDisposable
    {
        unsafe NgObjectRef* _t;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches end in Release, so explicit and finalizer disposal free the reference
            // the same way.
            if (disposing)
            {
                Dtor();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe NgObjectHandle()
        {
            DisposableInstanceTracker.AddInstance(this);
            _t = Module1.NewNgObjectRef();
            GC.KeepAlive(this);
        }

        private void Dtor()
        {
            Release();
        }

        private unsafe void Release()
        {
            DisposableInstanceTracker.RemoveInstance(this);

            // Clearing _t before deleting makes a second Release skip the native delete.
            NgObjectRef* p = _t;
            _t = null;
            if (p != null)
            {
                Module1.DeleteNgObjectRef(p);
            }
            GC.KeepAlive(this);
        }

        public unsafe NgObjectHandle op_Assign(CPNGObject* Other)
        {
            // The reference is reassigned in place, so the handle object itself never changes and
            // can be chained.
            Module1.AssignNgObjectRef(GetHandle(), (vfcore.CPRTObject*)Other);
            GC.KeepAlive(this);
            return this;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe implicit operator bool(NgObjectHandle Other)
        {
            return Module1.HoldsObject((vfcore.CPRTObject*)Other._t);
        }

        public unsafe NgObjectRef* GetHandle()
        {
            return _t;
        }
    }
}
