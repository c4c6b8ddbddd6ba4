using System.Runtime.InteropServices;
using PelriTro;
using vfcore;

namespace SmartMovie {
/// <summary>
/// Sequence wrapper over a native object, addressed through SequenceObjectWrapper's handle.
/// </summary>
public class rtiNGSequence : SequenceObjectWrapper {
	public unsafe rtiNGSequence(NativeObject* pObj) : base(pObj) {
	}

	public rtiNGSequence() {
	}

	private unsafe EngineSequence Sequence {
		get {
			return NativeSequenceHandle.op_MemberSelection(_pInterface)->Object;
		}
	}

	public uint Track_GetNTracks() {
		return Sequence.Track_GetNTracks();
	}

	/// <summary>
	/// The id of the track at the index, or 0 when there is none.
	/// </summary>
	public uint Track_GetEntryId(uint trackIndex) {
		return Sequence.Track_GetEntryId(trackIndex);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool GetRange(uint trackIndex, MTime startTime, MTime endTime, out uint startClipIndex, out uint endClipIndex) {
		return Sequence.GetRange(trackIndex, startTime, endTime, out startClipIndex, out endClipIndex);
	}

	/// <summary>
	/// The sequence has one format, so the position does not matter.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool GetVideoFormat(MTime position, out VideoFormat videoformat) {
		videoformat = Sequence.GetVideoFormat();
		return videoformat != null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsTrackCollapse(uint trackIndex) {
		return Sequence.IsTrackCollapse(trackIndex);
	}

	public unsafe MTime GetDuration() {
		mtime duration = new mtime(Sequence.GetDuration());
		return ConvertTypes.To_MTime(&duration);
	}
}

/// <summary>
/// Read-only sequence snapshot; unlike the media proxy, these getters do not call CheckState and
/// assume _rtiNGSequence is non-null.
/// </summary>
internal class CISequence : CProxyObjectSnapshot, ISequence {
	private rtiNGSequence _rtiNGSequence;

	public CISequence(CObjectSnapshot master) : base(master) {
		bool constructed = false;
		try {
			_rtiNGSequence = MasterObject().As<rtiNGSequence>();
			constructed = true;
		}
		finally {
			if (!constructed) {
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
		return _rtiNGSequence.Track_GetNTracks();
	}

	/// <summary>
	/// A child of this sequence's id, or the invalid id when there is no such track.
	/// </summary>
	public virtual unsafe ID GetTrackId(uint trackIndex) {
		CObjID entryId = new CObjID(_rtiNGSequence.Track_GetEntryId(trackIndex));
		return entryId.Id == 0 ? NGID.InvalidId : _ObjectId.CreateChildId(&entryId);
	}

	/// <summary>
	/// Null when there is no such track.
	/// </summary>
	public virtual ITrack GetTrack(uint trackIndex) {
		ID trackId = GetTrackId(trackIndex);
		IObjectSnapshot track = trackId.IsInvalid() ? null : GetDocument().GetObject(trackId);
		return track == null ? null : track.As<ITrack>();
	}

	public virtual MTime GetDuration() {
		return _rtiNGSequence.GetDuration();
	}

	public virtual uint GetTrackEntryId(uint trackIndex) {
		return _rtiNGSequence.Track_GetEntryId(trackIndex);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool GetRange(uint trackIndex, MTime startTime, MTime endTime, out uint startClipIndex, out uint endClipIndex) {
		return _rtiNGSequence.GetRange(trackIndex, startTime, endTime, out startClipIndex, out endClipIndex);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool GetVideoFormat(MTime position, out VideoFormat videoformat) {
		return _rtiNGSequence.GetVideoFormat(position, out videoformat);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool IsTrackCollapse(uint trackIndex) {
		return _rtiNGSequence.IsTrackCollapse(trackIndex);
	}
}

}
