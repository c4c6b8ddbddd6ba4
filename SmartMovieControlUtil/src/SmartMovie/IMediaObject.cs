/*
 * Reports a media object's category, codec name, Guid Crc and QuickCrc, duration, stream and
 * stream count and target path, plus a lock check and a split query.
 */
using System;

namespace SmartMovie
{
    public interface IMediaObject : IQueryInterface
    {
        SourceCategories Category { get; }
        string CodecName { get; }
        Guid Crc { get; }
        MTime Duration { get; }
        Guid QuickCrc { get; }
        uint Stream { get; }
        uint Streams { get; }
        string TargetPath { get; }
        bool IsLocked(bool showDialog);
        bool QuerySplit(MediaSplitType splitType);
    }
}
