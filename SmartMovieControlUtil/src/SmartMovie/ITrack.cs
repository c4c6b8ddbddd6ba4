/*
 * Reads one track: its clip count and type, each clip's rec-in, duration, mark-in, selection and
 * IClip by index, and the trim selection as in and out indexes with their TrimTypes.
 */
namespace SmartMovie
{
    public interface ITrack : IObjectSnapshot, IQueryInterface
    {
        uint GetClipCount();
        TrackType GetTrackType();
        MTime GetRecIn(uint clipIndex);
        MTime GetDuration(uint clipIndex);
        bool IsSelected(uint clipIndex);
        IClip GetClip(uint clipIndex);
        MTime GetMarkIn(uint clipIndex);
        bool Trim_GetSelection(out uint uIn, out TrimType trimTypeIn, out uint uOut, out TrimType trimTypeOut);
    }
}
