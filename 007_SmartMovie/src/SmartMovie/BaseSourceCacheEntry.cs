namespace SmartMovie {
/// <summary>
/// Cache slot that holds the track entry last read for a key.
/// </summary>
public class BaseSourceCacheEntry {
	protected BaseSourceTrackEntry _trackEntry;

	public BaseSourceTrackEntry TrackEntry {
		get {
			BaseSourceTrackEntry result = _trackEntry;
			return result;
		}
		set {
			_trackEntry = value;
		}
	}

	public BaseSourceCacheEntry() {
	}
}

}
