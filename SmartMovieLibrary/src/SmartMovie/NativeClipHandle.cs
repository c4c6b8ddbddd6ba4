/*
 * Owns one native raw clip handle that the constructor allocates and registers with
 * DisposableInstanceTracker; Dispose or the finalizer frees it. op_Assign points the owned handle
 * at a native object. The bool conversion is true only while the handle still exists and holds an
 * object.
 */
using System;

namespace SmartMovie
{
	/// <summary>
	/// Owns a native clip object pointer.
	/// </summary>
	public class NativeClipHandle : CDisposableInstance, IDisposable
	{
		private unsafe vfcore.RawClipObjectHandle* _t;

		public unsafe NativeClipHandle()
		{
			DisposableInstanceTracker.AddInstance(this);
			_t = Module1.NewRawClipObjectHandle();
			GC.KeepAlive(this);
		}

		~NativeClipHandle()
		{
			Dispose(false);
		}

		private void OnDispose()
		{
			ReleasePointer();
		}

		private unsafe void ReleasePointer()
		{
			DisposableInstanceTracker.RemoveInstance(this);
			vfcore.RawClipObjectHandle* pointer = _t;
			// The field is cleared before the delete, so a repeated release finds null and does
			// not free the handle twice.
			_t = null;
			if (pointer != null) {
				Module1.DeleteRawClipObjectHandle(pointer);
			}
			GC.KeepAlive(this);
		}

		public unsafe NativeClipHandle op_Assign(vfcore.RawClipObjectHandle* pT)
		{
			Module1.AssignRawClipObject(GetPointer(), pT);
			GC.KeepAlive(this);
			return this;
		}

		public static unsafe implicit operator bool(NativeClipHandle Other)
		{
			if (Other._t != null && Module1.HoldsObject((vfcore.CPRTObject*)Other._t)) {
				return true;
			}
			return false;
		}

		public unsafe vfcore.RawClipObjectHandle* GetPointer()
		{
			return GetPointerInternal();
		}

		protected unsafe vfcore.RawClipObjectHandle* GetPointerInternal()
		{
			return _t;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				OnDispose();
			} else {
				ReleasePointer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
