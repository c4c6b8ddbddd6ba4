using System;
using System.Collections.Generic;

namespace SmartMovie
{
	/// <summary>
	/// Wraps a native external media object.
	/// </summary>
	public partial class MediaObjectWrapper : IRTObjectWrapper, IDisposable
	{
		/// <summary>
		/// The object is valid only while this handle converts to true.
		/// </summary>
		protected readonly NativeMediaHandle _pInterface;
		protected int _threadId;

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
			return (bool)_pInterface;
		}

		public void ReleaseExternalMedia()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			// The handle is disposed even if the release step throws. Without disposing there is
			// nothing to do here, because the handle has its own finalizer.
			if (disposing) {
				try {
					ReleaseExternalMedia();
				} finally {
					((IDisposable)_pInterface).Dispose();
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
