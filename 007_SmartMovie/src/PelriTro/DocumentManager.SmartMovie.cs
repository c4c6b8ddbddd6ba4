using System;
using System.Collections.Generic;
using SmartMovie;

namespace PelriTro
{
    unsafe public partial class DocumentManager
    {
        /// <summary>
        /// Building a sequence from records and mode settings comes with the smart-movie creation
        /// (the editor); until then it is not supported.
        /// </summary>
        public virtual uint NewSmartMovieSequenceDocument(string tempName, Dictionary<int, List<DbFileRecord>> dbFileRecordList, IModeSetting settings, VideoFormat videoFormat, AudioFormat audioFormat)
        {
            throw new NotSupportedException("Smart-movie sequences are not built yet.");
        }
    }
}
