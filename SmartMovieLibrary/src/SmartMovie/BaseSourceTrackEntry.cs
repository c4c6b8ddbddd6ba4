/*
 * Plain, mutable data for one clip on a track; rtiTrack.GetEntry fills the times, selection and
 * clip id.
 */
namespace SmartMovie {
public class BaseSourceTrackEntry {
	public MTime tMarkIn;
	public MTime tMarkOut;
	public MTime tDuration;
	public MTime tRecIn;
	public MTime tRecOut;
	public uint dwFlags;
	public int zOrder;
	public bool bSelected;
	public uint ObjId_Clip;

	public BaseSourceTrackEntry() {
	}
}

}
