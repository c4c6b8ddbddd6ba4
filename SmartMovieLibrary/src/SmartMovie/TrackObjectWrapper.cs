/*
 * Binds a managed object to a native track through a NativeTrackHandle that it creates and owns.
 * SetObject and ObjectChanged retarget that handle, and IsAssignable tests a pointer with a
 * temporary handle that is disposed right away. IsValid and CheckState let subclasses such as
 * rtiTrack refuse work once the handle is empty. Dispose runs ReleaseManaged and then frees the
 * handle.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using vfcore;

namespace SmartMovie {

public partial class TrackObjectWrapper : IRTObjectWrapper, IDisposable {
	protected readonly NativeTrackHandle _pInterface;
	protected int _threadId;

	public TrackObjectWrapper() {
		_pInterface = new NativeTrackHandle();
		_threadId = Thread.CurrentThread.ManagedThreadId;
	}

	public unsafe TrackObjectWrapper(NativeObject* pObj) : this() {
		_SetObject(pObj);
	}

	private unsafe void _SetObject(NativeObject* pObj) {
		_pInterface.op_Assign((TrackObjectHandle*)pObj);
		GC.KeepAlive(this);
	}

	/// <summary>
	/// True when the object has the track interface.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool IsAssignable(NativeObject* pObj) {
		using (NativeTrackHandle test = new NativeTrackHandle()) {
			test.op_Assign((TrackObjectHandle*)pObj);
			// The result is taken before disposal, so test can be freed while the answer is kept.
			return test;
		}
	}

	public virtual unsafe void SetObject(NativeObject* pObj) {
		_SetObject(pObj);
	}

	public virtual unsafe void ObjectChanged(NativeObject* pObj, eObjectChangeType ctype, List<object> customChangeInfos) {
		_SetObject(pObj);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsValid() {
		// Uses NativeTrackHandle's bool conversion, false once disposed.
		return _pInterface;
	}

	/// <summary>
	/// Throws once the wrapper no longer holds a track.
	/// </summary>
	protected void CheckState() {
		if (!IsValid()) {
			// Reports the runtime type name, so a subclass such as rtiTrack is named in the
			// exception.
			throw new ObjectDisposedException(GetType().Name);
		}
	}

	public void ReleaseManaged() {
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
		if (disposing) {
			try {
				ReleaseManaged();
			}
			finally {
				// Runs even if ReleaseManaged throws, so the native track handle is still
				// released.
				_pInterface.Dispose();
			}
		}
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}

}
