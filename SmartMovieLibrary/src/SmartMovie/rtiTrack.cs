/*
 * Reads the clips of a native track for document snapshots. rtiTrack caches each GetEntry result
 * by clip index, misses included, until ObjectChanged clears the cache; a clip's out times are
 * computed as its in time plus its duration. CITrack is the snapshot proxy: it reaches rtiTrack
 * through its master object, turns missing clips into default values, and drops its rtiTrack
 * reference when the native track becomes invalid or is deleted.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PelriTro;
using vfcore;

namespace SmartMovie {
public partial class rtiTrack : TrackObjectWrapper {
	/// <summary>
	/// A value whose TrackEntry is null records an index where the native lookup found no clip, so
	/// that index is not asked about again.
	/// </summary>
	private readonly Dictionary<uint, BaseSourceCacheEntry> _cache_GetEntry = new Dictionary<uint, BaseSourceCacheEntry>();

	public unsafe rtiTrack(NativeObject* pObj) : base(pObj) {
	}

	public rtiTrack() {
	}

	public override unsafe void ObjectChanged(NativeObject* pObj, eObjectChangeType ctype, List<object> customChangeInfos) {
		// Throws ObjectDisposedException before the cache is touched if the wrapper no longer
		// holds a track.
		CheckState();
		// Cleared before retargeting, so no entry read from the old track state survives the
		// change.
		_cache_GetEntry.Clear();
		base.ObjectChanged(pObj, ctype, customChangeInfos);
	}

	private unsafe EngineTrack Track {
		get {
			return NativeTrackHandle.op_MemberSelection(_pInterface)->Object;
		}
	}

	public uint GetNItems() {
		return Track.GetNItems();
	}

	/// <summary>
	/// Null when there is no clip at the index.
	/// </summary>
	public unsafe BaseSourceTrackEntry GetEntry(uint index) {
		BaseSourceCacheEntry cached;
		if (!_cache_GetEntry.TryGetValue(index, out cached)) {
			mtime recIn, markIn, duration;
			bool selected;
			uint clipId;
			// Created even when the lookup fails, so the miss itself gets cached.
			cached = new BaseSourceCacheEntry();
			if (Track.GetEntry(index, out recIn, out markIn, out duration, out selected, out clipId)) {
				BaseSourceTrackEntry entry = new BaseSourceTrackEntry();
				entry.tRecIn = ConvertTypes.To_MTime(&recIn);
				entry.tMarkIn = ConvertTypes.To_MTime(&markIn);
				entry.tDuration = ConvertTypes.To_MTime(&duration);
				// For example, recIn 10, markIn 2 and duration 4 give recOut 14 and markOut 6.
				entry.tRecOut = entry.tRecIn + entry.tDuration;
				entry.tMarkOut = entry.tMarkIn + entry.tDuration;
				entry.bSelected = selected;
				entry.ObjId_Clip = clipId;
				cached.TrackEntry = entry;
			}
			// Every requested index is stored, including ones out of range, and the cache keeps
			// growing until the next ObjectChanged.
			_cache_GetEntry[index] = cached;
		}
		return cached.TrackEntry;
	}

	/// <summary>
	/// The id of the clip at the index as a child of the track's id, or null.
	/// </summary>
	public unsafe NGID GetClipId(NGID trackId, uint index) {
		BaseSourceTrackEntry entry = GetEntry(index);
		if (entry == null) {
			return null;
		}
		// The clip's numeric id becomes a child of the given track id.
		CObjID clipId = new CObjID(entry.ObjId_Clip);
		return trackId.CreateChildId(&clipId);
	}

	public MTime GetMarkIn(uint index) {
		BaseSourceTrackEntry entry = GetEntry(index);
		// A missing clip gives MTime.Unassigned here, while CITrack.GetRecIn and GetDuration give
		// zero.
		return entry == null ? MTime.Unassigned : entry.tMarkIn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool Trim_GetSelection(out uint uIn, out eTrimType trimTypeIn, out uint uOut, out eTrimType trimTypeOut) {
		return Track.Trim_GetSelection(out uIn, out trimTypeIn, out uOut, out trimTypeOut);
	}

	public TrackType GetTrackType() {
		return Track.TrackType;
	}
}

internal class CITrack : CProxyObjectSnapshot, ITrack {
	private rtiTrack _rtiTrack;

	public CITrack(CObjectSnapshot master) : base(master) {
		bool constructed = false;
		try {
			_rtiTrack = MasterObject().As<rtiTrack>();
			constructed = true;
		}
		finally {
			if (!constructed) {
				Dispose(true);
			}
		}
	}

	protected override void OnNGObjectChanged() {
		if (!_rtiTrack.IsValid()) {
			_rtiTrack = null;
			Invalidate();
		}
		base.OnNGObjectChanged();
	}

	protected override void OnNGObjectDeleted() {
		_rtiTrack = null;
	}

	public virtual uint GetClipCount() {
		return _rtiTrack.GetNItems();
	}

	public virtual MTime GetRecIn(uint clipIndex) {
		BaseSourceTrackEntry entry = _rtiTrack.GetEntry(clipIndex);
		MTime result;
		if (entry == null) {
			// A missing clip reads as time zero.
			result = (MTime)0.0;
		} else {
			result = entry.tRecIn;
		}
		return result;
	}

	public virtual MTime GetDuration(uint clipIndex) {
		BaseSourceTrackEntry entry = _rtiTrack.GetEntry(clipIndex);
		MTime result;
		if (entry == null) {
			result = (MTime)0.0;
		} else {
			result = entry.tDuration;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool IsSelected(uint clipIndex) {
		BaseSourceTrackEntry entry = _rtiTrack.GetEntry(clipIndex);
		bool result;
		if (entry == null) {
			result = false;
		} else {
			result = entry.bSelected;
		}
		return result;
	}

	public virtual ID GetSrcClipId(uint clipIndex) {
		// Returns null when the index has no clip.
		return _rtiTrack.GetClipId(_ObjectId, clipIndex);
	}

	public virtual TrackType GetTrackType() {
		return _rtiTrack.GetTrackType();
	}

	/// <summary>
	/// Null when there is no clip at the index.
	/// </summary>
	public virtual IClip GetClip(uint clipIndex) {
		NGID clipId = _rtiTrack.GetClipId(_ObjectId, clipIndex);
		// A null clip id skips the document lookup; an id that the document cannot resolve also
		// ends in null.
		IObjectSnapshot clip = clipId == null ? null : GetDocument().GetObject(clipId);
		return clip == null ? null : clip.As<IClip>();
	}

	public virtual MTime GetMarkIn(uint clipIndex) {
		return _rtiTrack.GetMarkIn(clipIndex);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool Trim_GetSelection(out uint uIn, out TrimType trimTypeIn, out uint uOut, out TrimType trimTypeOut) {
		bool result;
		eTrimType nativeTrimTypeIn = default(eTrimType);
		eTrimType nativeTrimTypeOut = default(eTrimType);
		// Native trim types are mapped to the public enum only when the track reports a trim
		// selection.
		if (_rtiTrack.Trim_GetSelection(out uIn, out nativeTrimTypeIn, out uOut, out nativeTrimTypeOut)) {
			trimTypeIn = ConvertTypes.ConvertTrimType(nativeTrimTypeIn);
			trimTypeOut = ConvertTypes.ConvertTrimType(nativeTrimTypeOut);
			result = true;
		} else {
			// On failure both trim types become None, and uIn and uOut keep whatever the native
			// call wrote.
			trimTypeIn = TrimType.None;
			trimTypeOut = TrimType.None;
			result = false;
		}
		return result;
	}
}

}
