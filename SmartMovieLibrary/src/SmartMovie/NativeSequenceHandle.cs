/*
 * Owns one native RtObjectRef pointer that Module1 creates in the constructor and frees in
 * ReleaseHandle, and the instance stays registered with DisposableInstanceTracker for that whole
 * time. op_Assign retargets the reference, and the bool conversion reports whether a reference
 * exists and holds an object. Both Dispose paths end in ReleaseHandle. The GC.KeepAlive calls keep
 * the instance reachable until each native call returns.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using vfcore;

namespace SmartMovie {
public class NativeSequenceHandle : CDisposableInstance, IDisposable {
	private unsafe RtObjectRef* _t;

	public unsafe NativeSequenceHandle() {
		DisposableInstanceTracker.AddInstance(this);
		_t = Module1.NewRtObjectRef();
		GC.KeepAlive(this);
	}

	private void DestroyHandle() {
		ReleaseHandle();
	}

	private unsafe void ReleaseHandle() {
		DisposableInstanceTracker.RemoveInstance(this);
		// The field is cleared before the native release, so a repeated Dispose finds null and
		// skips DeleteRtObjectRef.
		RtObjectRef* t = _t;
		_t = null;
		if (t != null) Module1.DeleteRtObjectRef(t);
		GC.KeepAlive(this);
	}

	[SpecialName]
	public unsafe NativeSequenceHandle op_Assign(RtObjectRef* pT) {
		Module1.AssignRtObjectRef(GetPointer(), pT);
		GC.KeepAlive(this);
		return this;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe implicit operator bool(NativeSequenceHandle Other) {
		// Reads false after disposal because _t is then null; a null Other throws
		// NullReferenceException.
		return Other._t != null && Module1.HoldsObject((CPRTObject*)Other._t);
	}

	public unsafe RtObjectRef* GetPointer() {
		return GetPointerCore();
	}

	protected unsafe RtObjectRef* GetPointerCore() {
		return _t;
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
		if (disposing) {
			DestroyHandle();
		} else {
			ReleaseHandle();
		}
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	[SpecialName]
	public static unsafe RtObjectRef* op_MemberSelection(NativeSequenceHandle Other) {
		return Other.GetPointer();
	}
}

}
