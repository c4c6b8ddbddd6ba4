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
        /// Finds the indexes of the first and last clips on the track that fall in the given time
        /// span; the bool result reports whether any were found.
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
