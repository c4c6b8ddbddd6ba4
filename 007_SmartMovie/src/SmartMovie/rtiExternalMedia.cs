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

		private unsafe EngineClip Media
		{
			get { return NativeMediaHandle.op_MemberSelection(_pInterface)->Object; }
		}

		public System.Guid GetMediaRef()
		{
			return Media.MediaRef;
		}

		/// <summary>
		/// Null unless the media has every category asked for; it has one stream of each.
		/// </summary>
		public unsafe IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index)
		{
			eSourceCategory categories = ConvertTypes.Convert(category);
			if (categories == 0 || (Media.Categories & categories) != categories || stream != 0 || index != 0) {
				return null;
			}
			vfcore.mtime length = new vfcore.mtime(Media.MediaLength);
			return new CMediaObject(category, Media.Path, ConvertTypes.To_MTime(&length));
		}
	}
}
