/*
 * Trim kinds None as 0, Rec as 1 and RecLimit as 0x8, as reported by ITrack.Trim_GetSelection.
 */
namespace SmartMovie
{
    public enum TrimType
    {
        None = 0x0000,
        Rec = 0x0001,
        RecLimit = 0x0008,
    }
}
