/*
 * Track kinds numbered 0 to 3: Normal, BG, CP and Reference.
 */
namespace SmartMovie
{
    public enum TrackType
    {
        TrackType_Normal = 0x0000,
        TrackType_BG = 0x0001,
        TrackType_CP = 0x0002,
        TrackType_Reference = 0x0003,
    }
}
