/*
 * Holds a native external media object through a NativeMediaHandle, which the constructor creates,
 * and records the managed ID of the constructing thread. SetObject, ObjectChanged and the pointer
 * constructor each reassign the handle to the given native object, and ObjectChanged ignores the
 * change type and infos. IsValid reports whether the handle currently holds an object. Dispose
 * runs ReleaseExternalMedia, then disposes the handle even if that call throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartMovie
{
	/// <summary>
	/// Wraps a native external media object.
	/// </summary>
	public partial class MediaObjectWrapper : IRTObjectWrapper, IDisposable
	{
		protected readonly NativeMediaHandle _pInterface;
		protected int _threadId;

		public MediaObjectWrapper()
		{
			_pInterface = new NativeMediaHandle();
			_threadId = Thread.CurrentThread.ManagedThreadId;
		}

		public unsafe MediaObjectWrapper(vfcore.NativeObject* pObj)
			: this()
		{
			_SetObject(pObj);
		}

		private unsafe void _SetObject(vfcore.NativeObject* pObj)
		{
			_pInterface.op_Assign((vfcore.ExternalMediaObjectHandle*)pObj);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// True when the object has the external media interface.
		/// </summary>
		public virtual unsafe bool IsAssignable(vfcore.NativeObject* pObj)
		{
			// A temporary handle tests the cast, and its bool conversion becomes the result before
			// the using block frees it.
			using (NativeMediaHandle test = new NativeMediaHandle()) {
				test.op_Assign((vfcore.ExternalMediaObjectHandle*)pObj);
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

		public void ReleaseExternalMedia()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				try {
					ReleaseExternalMedia();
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
