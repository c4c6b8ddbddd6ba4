namespace SmartMovie
{
    public interface ISequence : IObjectSnapshot, IQueryInterface
    {
        ID ObjectId { get; }
        uint GetTrackCount();
        ITrack GetTrack(uint TrackIndex);
        uint GetTrackEntryId(uint TrackIndex);
        ID GetTrackId(uint TrackIndex);
        /// <summary>
        /// Finds the clips on the track that fall in the given time span, as the index range from
        /// startClipIndex up to but not including endClipIndex; the bool result reports whether
        /// any were found.
        /// </summary>
        bool GetRange(uint trackIndex, MTime startTime, MTime endTime, out uint startClipIndex, out uint endClipIndex);
        MTime GetDuration();
        bool GetVideoFormat(MTime position, out VideoFormat videoformat);
        /// <summary>
        /// Tells whether the track is shown collapsed.
        /// </summary>
        bool IsTrackCollapse(uint trackIndex);
    }
}
