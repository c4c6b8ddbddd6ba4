/*
 * Exposes an external media object of a document snapshot through IMediaExtern, holding the
 * rtiExternalMedia taken from the master object. When a change notification finds the native
 * object no longer valid, the proxy drops its reference and invalidates itself; on deletion it
 * only drops the reference. Public members call CheckState before they read anything.
 */
using System;

namespace SmartMovie {
internal class CIMediaExtern : CProxyObjectSnapshot, IMediaExtern {
	private rtiExternalMedia _rtiExternalMedia;

	public CIMediaExtern(CObjectSnapshot master) : base(master) {
		bool constructed = false;
		try {
			_rtiExternalMedia = MasterObject().As<rtiExternalMedia>();
			constructed = true;
		}
		finally {
			// Reached only when As threw, so the half-built proxy is disposed before the exception
			// leaves the constructor.
			if (!constructed) {
				Dispose(true);
			}
		}
	}

	protected override void OnNGObjectChanged() {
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
			return _MediaGuid;
		}
	}

	public virtual IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index) {
		CheckState();
		return _GetMediaObject(category, stream, index);
	}

	public virtual IMediaObject GetMediaObject(SourceCategories category, uint stream) {
		CheckState();
		return GetMediaObject(category, stream, 0u);
	}

	public virtual IMediaObject GetMediaObject(SourceCategories category) {
		CheckState();
		return GetMediaObject(category, 0u);
	}

	private Guid _MediaGuid {
		get {
			return _rtiExternalMedia.GetMediaRef();
		}
	}

	private IMediaObject _GetMediaObject(SourceCategories category, uint stream, uint index) {
		return null;
	}
}

}
