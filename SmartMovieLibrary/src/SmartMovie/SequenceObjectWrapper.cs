/*
 * Binds a managed object to a native sequence through a NativeSequenceHandle that it creates and
 * owns. SetObject and ObjectChanged both retarget that handle to the given native object.
 * IsAssignable probes a pointer with a throwaway handle, and Dispose frees the handle after
 * ReleaseManaged. The id of the creating thread is recorded in _threadId.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using vfcore;

namespace SmartMovie {

public partial class SequenceObjectWrapper : IRTObjectWrapper, IDisposable {
	protected readonly NativeSequenceHandle _pInterface;
	protected int _threadId;

	public SequenceObjectWrapper() {
		_pInterface = new NativeSequenceHandle();
		_threadId = Thread.CurrentThread.ManagedThreadId;
	}

	public unsafe SequenceObjectWrapper(NativeObject* pObj) : this() {
		_SetObject(pObj);
	}

	private unsafe void _SetObject(NativeObject* pObj) {
		_pInterface.op_Assign((RtObjectRef*)pObj);
		GC.KeepAlive(this);
	}

	/// <summary>
	/// True when the object has the sequence interface.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool IsAssignable(NativeObject* pObj) {
		using (NativeSequenceHandle test = new NativeSequenceHandle()) {
			test.op_Assign((RtObjectRef*)pObj);
			// The conversion to bool runs before the using block disposes test, so the answer
			// outlives the probe handle.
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
		// Uses NativeSequenceHandle's bool conversion, which is false once the handle is disposed or
		// empty.
		return _pInterface;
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
				// The finally block frees the native handle even if ReleaseManaged throws.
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
