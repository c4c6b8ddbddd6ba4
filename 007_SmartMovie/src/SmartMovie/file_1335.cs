using System.Runtime.InteropServices;
using vfcore;

namespace SmartMovie {
/// <summary>
/// Sequence wrapper over a native object, addressed through BeWrapper's handle.
/// </summary>
public class rtiNGSequence : BeWrapper {
	public unsafe rtiNGSequence(NativeObject* pObj) : base(pObj) {
	}

	public rtiNGSequence() {
	}
}

/// <summary>
/// Read-only sequence snapshot; unlike the media proxy, these getters do not call CheckState and
/// assume _rtiNGSequence is non-null.
/// </summary>
internal class CISequence : CProxyObjectSnapshot, ISequence {
	private rtiNGSequence _rtiNGSequence;

	public CISequence(CObjectSnapshot master) : base(master) {
		bool flag = false;
		try {
			_rtiNGSequence = MasterObject().As<rtiNGSequence>();
			flag = true;
		}
		finally {
			if (!flag) {
				Dispose(true);
			}
		}
	}

	protected override void OnNGObjectChanged() {
		// An invalid native object drops the wrapper and invalidates the snapshot before the base
		// handler runs.
		if (!_rtiNGSequence.IsValid()) {
			_rtiNGSequence = null;
			Invalidate();
		}
		base.OnNGObjectChanged();
	}

	protected override void OnNGObjectDeleted() {
		_rtiNGSequence = null;
	}

	public virtual uint GetTrackCount() {
		uint result = _rtiNGSequence.Track_GetNTracks();
		return result;
	}

	public virtual uint GetTrackEntryId(uint trackIndex) {
		uint result = _rtiNGSequence.Track_GetEntryId(trackIndex);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool GetRange(uint trackIndex, MTime startTime, MTime endTime, ref uint startClipIndex, ref uint endClipIndex) {
		bool result = _rtiNGSequence.GetRange(trackIndex, startTime, endTime, ref startClipIndex, ref endClipIndex);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool GetVideoFormat(MTime position, ref VideoFormat videoformat) {
		bool result = _rtiNGSequence.GetVideoFormat(position, ref videoformat);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool IsTrackCollapse(uint trackIndex) {
		bool result = _rtiNGSequence.IsTrackCollapse(trackIndex);
		return result;
	}
}

}
