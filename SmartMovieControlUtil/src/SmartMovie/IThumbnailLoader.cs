/*
 * Gets a record thumbnail sample for a query, or tries to cache it.
 */
namespace SmartMovie
{
    public interface IThumbnailLoader : IPublicInterface
    {
        ISample GetRecordThumb(ThumbnailQueryStruct query);
        bool TryCreateThumbCache(ThumbnailQueryStruct query);
    }
}
