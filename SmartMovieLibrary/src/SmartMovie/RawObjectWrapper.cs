/*
 * Holds a native raw clip object through a NativeClipHandle, which the constructor creates, and
 * records the constructing thread's managed ID. SetObject, ObjectChanged and the pointer
 * constructor each reassign the handle to the given object. IsValid reports whether the handle
 * holds one. Dispose calls ReleaseRawClip, then disposes the handle even if that throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartMovie
{
	/// <summary>
	/// Wraps a native raw clip object.
	/// </summary>
	public partial class RawObjectWrapper : IRTObjectWrapper, IDisposable
	{
		protected readonly NativeClipHandle _pInterface;
		protected int _threadId;

		public RawObjectWrapper()
		{
			_pInterface = new NativeClipHandle();
			_threadId = Thread.CurrentThread.ManagedThreadId;
		}

		public unsafe RawObjectWrapper(vfcore.NativeObject* pObj)
			: this()
		{
			_SetObject(pObj);
		}

		private unsafe void _SetObject(vfcore.NativeObject* pObj)
		{
			_pInterface.op_Assign((vfcore.RawClipObjectHandle*)pObj);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// True when the object has the raw clip interface.
		/// </summary>
		public virtual unsafe bool IsAssignable(vfcore.NativeObject* pObj)
		{
			// A temporary handle tests the cast, and its bool conversion is taken as the result
			// before the using block frees it.
			using (NativeClipHandle test = new NativeClipHandle()) {
				test.op_Assign((vfcore.RawClipObjectHandle*)pObj);
				return test;
			}
		}

		public virtual unsafe void SetObject(vfcore.NativeObject* pObj)
		{
			_SetObject(pObj);
		}

		public virtual unsafe void ObjectChanged(vfcore.NativeObject* pObj, eObjectChangeType ctype, List<object> customChangeInfos)
		{
			_SetObject(pObj);
		}

		public bool IsValid()
		{
			return _pInterface;
		}

		public void ReleaseRawClip()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				try {
					ReleaseRawClip();
				} finally {
					_pInterface.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
