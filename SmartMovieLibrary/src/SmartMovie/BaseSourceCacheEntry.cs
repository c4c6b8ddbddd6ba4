/*
 * Wraps one track entry, so a cache can also record a lookup that found no clip.
 */
namespace SmartMovie {
public class BaseSourceCacheEntry {
	protected BaseSourceTrackEntry _trackEntry;

	public BaseSourceTrackEntry TrackEntry {
		get {
			return _trackEntry;
		}
		set {
			_trackEntry = value;
		}
	}

	public BaseSourceCacheEntry() {
	}
}

}
