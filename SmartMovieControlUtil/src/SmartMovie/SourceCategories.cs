/*
 * Source flags; AV combines Video and Audio, and Virtual and Flags share the value 0x4.
 */
using System;

namespace SmartMovie
{
    [Flags]
    public enum SourceCategories
    {
        None = 0x0000,
        Video = 0x0001 << 0,
        Audio = 0x0001 << 1,
        AV = Video | Audio,
        Virtual = 0x0001 << 2,
        Flags = 0x0001 << 2
    }
}
