/*
 * Extends the media wrapper to read the media reference GUID from the engine clip behind its
 * native handle.
 */
namespace SmartMovie
{
	public class rtiExternalMedia : MediaObjectWrapper
	{
		public unsafe rtiExternalMedia(vfcore.NativeObject* pObj)
			: base(pObj)
		{
		}

		public rtiExternalMedia()
		{
		}

		private unsafe EngineClip Media
		{
			get { return NativeMediaHandle.op_MemberSelection(_pInterface)->Object; }
		}

		public System.Guid GetMediaRef()
		{
			return Media.MediaRef;
		}
	}
}
