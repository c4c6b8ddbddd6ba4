/*
 * Identifies media by a Guid and hands out its media objects, narrowed by category, then stream,
 * then index.
 */
using System;

namespace SmartMovie
{
    public interface IMediaExtern : IObjectSnapshot, IQueryInterface
    {
        Guid MediaGuid { get; }
        IMediaObject GetMediaObject(SourceCategories category);
        IMediaObject GetMediaObject(SourceCategories category, uint stream);
        IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index);
    }
}
