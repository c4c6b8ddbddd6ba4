/*
 * Owns one native object wrapper, allocated in the constructor and registered with
 * DisposableInstanceTracker until released. DoCmd uses one as the slot that FindObject fills by
 * path. op_Assign repoints the wrapper. op_MemberSelection and GetHandle both hand out the raw
 * pointer, which stays owned by this handle. The bool conversion tells whether the wrapper holds
 * an object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using vfcore;

namespace SmartMovie
{
    public class RtObjectHandle : CDisposableInstance, IDisposable
    {
        unsafe NativeObject* _t;

        public unsafe RtObjectHandle()
        {
            DisposableInstanceTracker.AddInstance(this);
            _t = Module1.NewRtObjectWrapper();
            GC.KeepAlive(this);
        }
        private void Dtor()
        {
            Release();
        }

        private unsafe void Release()
        {
            DisposableInstanceTracker.RemoveInstance(this);

            NativeObject* p = _t;
            // Nulling _t before the delete lets a repeated Release skip freeing the wrapper twice.
            _t = null;
            if (p != null)
            {
                Module1.DeleteRtObjectWrapper(p);
            }
            GC.KeepAlive(this);
        }

        public unsafe RtObjectHandle op_Assign(NativeObject* Other)
        {
            Module1.AssignRtObjectWrapper(GetHandle(), Other);
            GC.KeepAlive(this);
            return this;
        }

        public static unsafe NativeObject* op_MemberSelection(RtObjectHandle Other)
        {
            // The returned pointer is valid only until this handle is disposed.
            return Other.GetHandle();
        }

        protected unsafe NativeObject* GetRawHandle()
        {
            return _t;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Explicit disposal and finalization both end in Release.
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

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe implicit operator bool(RtObjectHandle Other)
        {
            // False for an empty wrapper, as after construction or a failed lookup.
            return Module1.HoldsObject((vfcore.CPRTObject*)Other._t);
        }

        public unsafe NativeObject* GetHandle()
        {
            return GetRawHandle();
        }
    }
}
