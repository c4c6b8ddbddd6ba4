namespace SmartMovie
{
    using System.Collections.Generic;

    /// <summary>
    /// Record thumbnails, made once per record and kept until the record's thumbnails are
    /// deleted. Decoding is the engine's: its stand-in gives a blank picture of thumbnail size.
    /// </summary>
    public class ThumbnailLoader : IThumbnailLoader
    {
        private const int ThumbWidth = 160;

        private const int ThumbHeight = 120;

        private static readonly Dictionary<uint, ISample> _thumbs = new Dictionary<uint, ISample>();

        public string Description
        {
            get { return "ThumbnailLoader"; }
        }

        public static void DeleteAllRecordThumbs()
        {
            lock (_thumbs)
            {
                _thumbs.Clear();
            }
        }

        public static void DeleteRecordThumbs(uint[] recordIds)
        {
            lock (_thumbs)
            {
                foreach (uint recordId in recordIds)
                {
                    _thumbs.Remove(recordId);
                }
            }
        }

        /// <summary>
        /// Null for a record that is not in the database.
        /// </summary>
        public ISample GetRecordThumb(ThumbnailQueryStruct str)
        {
            ISample sample;
            lock (_thumbs)
            {
                this.TryCreateThumbCache(str);
                _thumbs.TryGetValue(str.RecordID, out sample);
            }
            return sample;
        }

        public bool TryCreateThumbCache(ThumbnailQueryStruct str)
        {
            lock (_thumbs)
            {
                if (_thumbs.ContainsKey(str.RecordID) || PublicInterface.Get<IAssetDbQuery>().GetDbObject(str.RecordID) == null)
                {
                    return false;
                }
                NGSample sample = new NGSample();
                sample.SetSample(new byte[ThumbWidth * ThumbHeight * 3], ThumbWidth, ThumbHeight);
                _thumbs[str.RecordID] = sample;
                return true;
            }
        }
    }
}
