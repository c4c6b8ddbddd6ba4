/*
 * All instances share one static cache keyed by record id, guarded by locking the dictionary
 * itself. GetRecordThumb fills the cache on the first request through TryCreateThumbCache, then
 * reads it. The lock is re-entrant, so the nested lock in TryCreateThumbCache on the same thread
 * does not block. After an entry is deleted, the next request decodes the file again.
 */
namespace SmartMovie
{
    using System.Collections.Generic;

    /// <summary>
    /// Record thumbnails, the first frame of the record's file as the engine decodes it at
    /// thumbnail size, made once per record and kept until the record's thumbnails are deleted.
    /// </summary>
    public class ThumbnailLoader : IThumbnailLoader
    {
        private const int ThumbWidth = 160;

        private const int ThumbHeight = 120;

        /// <summary>
        /// Static, so the delete methods can clear it without an instance.
        /// </summary>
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
                // Returns false both when the thumb is already cached and when the record is
                // missing; the lookup below tells the two apart.
                this.TryCreateThumbCache(str);
                _thumbs.TryGetValue(str.RecordID, out sample);
            }
            return sample;
        }

        public unsafe bool TryCreateThumbCache(ThumbnailQueryStruct str)
        {
            lock (_thumbs)
            {
                DbFileRecord record = PublicInterface.Get<IAssetDbQuery>().GetDbObject(str.RecordID) as DbFileRecord;
                if (_thumbs.ContainsKey(str.RecordID) || record == null)
                {
                    return false;
                }
                // The file is opened at 160 by 120, so the stored sample has that size, and
                // SetSample gets the same width.
                Playee* playee = sip.play.PlayeeBasic.OpenFile_(record.FullPath, ThumbWidth, ThumbHeight);
                SampleObjectHandle* frame = Module1.NewHandle<SampleObjectHandle>();
                sip.play.PlayeeBasic.GetSample_(playee, frame);
                NGSample sample = new NGSample();
                sample.SetSample(frame, null, ThumbWidth);
                _thumbs[str.RecordID] = sample;
                Module1.ResetSampleObject(frame);
                Module1.delete(frame, 8UL);
                sip.play.PlayeeBasic.Close_(playee);
                Module1.ReleasePlayeeObject((PlayeeObjectHandle*)playee);
                Module1.delete(playee, 8UL);
                return true;
            }
        }
    }
}
