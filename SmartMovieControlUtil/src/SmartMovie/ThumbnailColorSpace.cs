/*
 * Thumbnail pixel orders, BGR as 0 and BGRA, with alpha, as 1.
 */
namespace SmartMovie
{
    public enum ThumbnailColorSpace
    {
        BGR = 0,
        BGRA = 1,
    }
}
