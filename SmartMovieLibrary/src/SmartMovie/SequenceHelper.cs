/*
 * Finds a clip's asset database record: the media GUID comes from the clip's IMediaExtern
 * interface, and the record is fetched by that GUID through the registered IAssetDbQuery service.
 */
using System;

namespace SmartMovie
{
    class SequenceHelper
    {
        public static DbRecord GetClipDbObject(IClip clip)
        {
            var dbQueries = PublicInterface.Get<IAssetDbQuery>();
            if (dbQueries == null)
            {
                return null;
            }
            Guid mediaGuid = GetClipMediaGuid(clip);
            return dbQueries.GetDbObject(mediaGuid);
        }

        public static Guid GetClipMediaGuid(IClip clip)
        {
            if (clip != null)
            {
                var mediaProvider = (clip as IQueryInterface).As<IMediaExtern>();
                if (mediaProvider != null)
                {
                    return mediaProvider.MediaGuid;
                }
            }
            // Returned for a null clip or one that yields no IMediaExtern.
            return Guid.Empty;
        }

    }
}
