using System;

namespace SmartMovie {
/// <summary>
/// Snapshot proxy over an external-media object; once the native object is deleted or invalid, the
/// cached wrapper is dropped and later calls go through CheckState.
/// </summary>
internal class CIMediaExtern : CProxyObjectSnapshot, IMediaExtern {
	private rtiExternalMedia _rtiExternalMedia;

	public CIMediaExtern(CObjectSnapshot master) : base(master) {
		bool constructed = false;
		// If the cast throws, the finally block disposes the partly built proxy so it does not
		// outlive a failed constructor.
		try {
			_rtiExternalMedia = MasterObject().As<rtiExternalMedia>();
			constructed = true;
		}
		finally {
			if (!constructed) {
				Dispose(true);
			}
		}
	}

	protected override void OnNGObjectChanged() {
		// Invalidate runs before the base handler, so the base sees the proxy already marked
		// invalid.
		if (!_rtiExternalMedia.IsValid()) {
			_rtiExternalMedia = null;
			Invalidate();
		}
		base.OnNGObjectChanged();
	}

	protected override void OnNGObjectDeleted() {
		_rtiExternalMedia = null;
	}

	public virtual Guid MediaGuid {
		get {
			CheckState();
			Guid result = _MediaGuid;
			return result;
		}
	}

	/// <summary>
	/// Every public overload calls CheckState before reaching the wrapper, which may be null after
	/// deletion.
	/// </summary>
	public virtual IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index) {
		CheckState();
		IMediaObject result = _GetMediaObject(category, stream, index);
		return result;
	}

	public virtual IMediaObject GetMediaObject(SourceCategories category, uint stream) {
		CheckState();
		// A missing index defaults to 0; a missing stream also defaults to 0.
		IMediaObject result = GetMediaObject(category, stream, 0u);
		return result;
	}

	public virtual IMediaObject GetMediaObject(SourceCategories category) {
		CheckState();
		IMediaObject result = GetMediaObject(category, 0u);
		return result;
	}

	private Guid _MediaGuid {
		get {
			Guid result = _rtiExternalMedia.GetMediaRef();
			return result;
		}
	}

	/// <summary>
	/// Always returns null for every category, stream and index.
	/// </summary>
	private IMediaObject _GetMediaObject(SourceCategories category, uint stream, uint index) {
		IMediaObject result = null;
		return result;
	}
}

}
