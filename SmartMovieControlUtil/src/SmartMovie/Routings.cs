/*
 * Channel flags; Channel4 to Channel7 add 0x10 to one of the Channel0 to Channel3 bits, so a bit
 * test for Channel0 also matches Channel4, and Channel8 equals Flags.
 */
using System;

namespace SmartMovie
{
    [Flags]
    public enum Routings
    {
        None = 0x0000,
        Channel0 = 0x0001,
        Channel1 = 0x0002,
        Channel2 = 0x0004,
        Channel3 = 0x0008,
        Channel4 = 0x0010 | 0x0001,
        Channel5 = 0x0010 | 0x0002,
        Channel6 = 0x0010 | 0x0004,
        Channel7 = 0x0010 | 0x0008,
        Flags = 0x0100,
        Channel8 = Flags
    }
}
