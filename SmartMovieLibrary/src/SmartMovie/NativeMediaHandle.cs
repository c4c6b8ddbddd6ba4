/*
 * Owns one native external media handle that the constructor allocates and registers with
 * DisposableInstanceTracker; Dispose or the finalizer frees it. op_Assign points the owned handle
 * at a native object. The bool conversion is true only while the handle exists and holds an
 * object.
 */
using System;

namespace SmartMovie
{
	/// <summary>
	/// Owns a native external media object pointer.
	/// </summary>
	public class NativeMediaHandle : CDisposableInstance, IDisposable
	{
		private unsafe vfcore.ExternalMediaObjectHandle* _t;

		public unsafe NativeMediaHandle()
		{
			DisposableInstanceTracker.AddInstance(this);
			_t = Module1.NewExternalMediaObjectHandle();
			GC.KeepAlive(this);
		}

		~NativeMediaHandle()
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
			vfcore.ExternalMediaObjectHandle* pointer = _t;
			// The field is cleared before the delete, so a repeated release finds null and frees
			// nothing twice.
			_t = null;
			if (pointer != null) {
				Module1.DeleteExternalMediaObjectHandle(pointer);
			}
			GC.KeepAlive(this);
		}

		public unsafe NativeMediaHandle op_Assign(vfcore.ExternalMediaObjectHandle* pT)
		{
			Module1.AssignExternalMediaObject(GetPointer(), pT);
			GC.KeepAlive(this);
			return this;
		}

		public static unsafe implicit operator bool(NativeMediaHandle Other)
		{
			if (Other._t != null && Module1.HoldsObject((vfcore.CPRTObject*)Other._t)) {
				return true;
			}
			return false;
		}

		public unsafe vfcore.ExternalMediaObjectHandle* GetPointer()
		{
			return GetPointerInternal();
		}

		protected unsafe vfcore.ExternalMediaObjectHandle* GetPointerInternal()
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

		/// <summary>
		/// Hands out the owned pointer so callers such as rtiExternalMedia can dereference its
		/// members.
		/// </summary>
		public static unsafe vfcore.ExternalMediaObjectHandle* op_MemberSelection(NativeMediaHandle Other)
		{
			return Other.GetPointer();
		}
	}
}
