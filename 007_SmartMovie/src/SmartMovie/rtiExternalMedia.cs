namespace SmartMovie
{
	/// <summary>
	/// Constructed either around a native object or empty.
	/// </summary>
	public class rtiExternalMedia : MediaObjectWrapper
	{
		public unsafe rtiExternalMedia(vfcore.NativeObject* pObj)
			: base(pObj)
		{
		}

		public rtiExternalMedia()
		{
		}
	}
}
