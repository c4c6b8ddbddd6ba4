/*
 * Gives TrackObjectWrapper its native track reference. The constructor allocates it, op_Assign
 * retargets it through AssignTrackObject, and the bool conversion is true only while the pointer
 * is set and holds an object. Disposing with either flag value reaches ReleaseHandle, which
 * deregisters the instance and frees the pointer. op_MemberSelection and GetPointer return the raw
 * pointer, which rtiTrack dereferences to reach the engine track.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using vfcore;

namespace SmartMovie {
/// <summary>
/// Owns one native TrackObjectHandle pointer, registered with DisposableInstanceTracker while alive.
/// </summary>
public class NativeTrackHandle : CDisposableInstance, IDisposable {
	private unsafe TrackObjectHandle* _t;

	public unsafe NativeTrackHandle() {
		DisposableInstanceTracker.AddInstance(this);
		_t = Module1.NewTrackObjectHandle();
		GC.KeepAlive(this);
	}

	private void DestroyHandle() {
		ReleaseHandle();
	}

	private unsafe void ReleaseHandle() {
		DisposableInstanceTracker.RemoveInstance(this);
		TrackObjectHandle* t = _t;
		// Cleared before the native delete, so a second Dispose finds null and frees nothing
		// twice.
		_t = null;
		if (t != null) Module1.DeleteTrackObjectHandle(t);
		GC.KeepAlive(this);
	}

	[SpecialName]
	public unsafe NativeTrackHandle op_Assign(TrackObjectHandle* pT) {
		Module1.AssignTrackObject(GetPointer(), pT);
		GC.KeepAlive(this);
		return this;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe implicit operator bool(NativeTrackHandle Other) {
		return Other._t != null && Module1.HoldsObject((CPRTObject*)Other._t);
	}

	public unsafe TrackObjectHandle* GetPointer() {
		return GetPointerCore();
	}

	protected unsafe TrackObjectHandle* GetPointerCore() {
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
	public static unsafe TrackObjectHandle* op_MemberSelection(NativeTrackHandle Other) {
		return Other.GetPointer();
	}
}

}
