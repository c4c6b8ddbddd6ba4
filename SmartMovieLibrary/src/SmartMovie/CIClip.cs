/*
 * Presents a master snapshot as a clip by caching its rtiRawClip view. The cached wrapper is
 * dropped and Invalidate is called once it stops holding a native object.
 */
using System;

namespace SmartMovie
{
	class CIClip : CProxyObjectSnapshot, IClip
	{
		public CIClip(CObjectSnapshot master)
			: base(master)
		{
			try {
				_rtiRawClip = MasterObject().As<rtiRawClip>();
			} catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}

		protected override void OnNGObjectChanged()
		{
			if (_rtiRawClip.IsValid() == false) {
				_rtiRawClip = null;
				Invalidate();
			}
			base.OnNGObjectChanged();
		}

		protected override void OnNGObjectDeleted()
		{
			_rtiRawClip = null;
		}

		public rtiRawClip _rtiRawClip;
	}
}
