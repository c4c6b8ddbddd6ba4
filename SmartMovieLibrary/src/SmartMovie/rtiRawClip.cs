/*
 * A raw clip wrapper that adds nothing beyond its base class constructors.
 */
namespace SmartMovie
{
	public class rtiRawClip : RawObjectWrapper
	{
		public unsafe rtiRawClip(vfcore.NativeObject* pObj)
			: base(pObj)
		{
		}

		public rtiRawClip()
		{
		}
	}
}
