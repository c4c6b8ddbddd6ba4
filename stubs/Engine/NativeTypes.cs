// Stands in for the native engine's types behind part 007: the smart-pointer structs the
// wrappers hold (each one 8-byte slot holding a reference to an engine object of
// EngineObjects.cs, empty when zero), the native enums, the GUID, object paths and ids, the
// allocator tags and the helper types of the C++ runtime (placement new, std arrays).
using System;
using System.Collections.Generic;

namespace vfcore
{
    public struct NativeObject { internal IntPtr Ref; internal EngineObject Object => Module1.Target(Ref) as EngineObject; }
    public struct CPRTObject { internal IntPtr Ref; }
    /// <summary>The raw clip interface of a clip.</summary>
    public struct RawClipObjectHandle { internal IntPtr Ref; internal EngineClip Object => Module1.Target(Ref) as EngineClip; }
    /// <summary>The external media interface of a clip.</summary>
    public struct ExternalMediaObjectHandle { internal IntPtr Ref; internal EngineClip Object => Module1.Target(Ref) as EngineClip; }

    /// <summary>A time in seconds; NaN when unassigned.</summary>
    public struct mtime
    {
        internal double Value;

        internal mtime(double value)
        {
            Value = value;
        }
    }
}

public struct CPNGObject { internal IntPtr Ref; }
public struct CPObjectMemory { internal IntPtr Ref; }
public struct CRTObject { internal IntPtr Ref; }
public struct ObjectMemoryHandle { internal IntPtr Ref; }
/// <summary>The sequence interface.</summary>
public struct RtObjectRef { internal IntPtr Ref; internal EngineSequence Object => Module1.Target(Ref) as EngineSequence; }
/// <summary>The track interface.</summary>
public struct TrackObjectHandle { internal IntPtr Ref; internal EngineTrack Object => Module1.Target(Ref) as EngineTrack; }
/// <summary>A rendered player sample.</summary>
public struct SampleObjectHandle { internal IntPtr Ref; internal EngineSample Object => Module1.Target(Ref) as EngineSample; }
public struct NgObjectRef { internal IntPtr Ref; }
public struct FixedBlock8B { internal IntPtr Ref; }
public struct FixedBlock8C { internal IntPtr Ref; }
public struct BjObjectHandle { internal IntPtr Ref; }
public struct BwObjectHandle { internal IntPtr Ref; }
public struct EnObjectHandle { internal IntPtr Ref; }
public struct EoObjectHandle { internal IntPtr Ref; }
public struct SampleSlot { internal IntPtr Ref; }
public struct EuObjectHandle { internal IntPtr Ref; }
public struct PlayeeObjectHandle { internal IntPtr Ref; }
public struct PlayerSlot { internal IntPtr Ref; }
public struct FlObjectHandle { internal IntPtr Ref; }
public struct Playee { internal IntPtr Ref; internal EnginePlayee Object => Module1.Target(Ref) as EnginePlayee; }
public struct ExporterWrapper { internal IntPtr Ref; internal EngineExporter Object => Module1.Target(Ref) as EngineExporter; }

/// <summary>The document the slot holds, with the calls the managed side makes on it.</summary>
public struct CNGDocument { internal IntPtr Ref; internal EngineDocument Object => Module1.Target(Ref) as EngineDocument; }

/// <summary>An object path: the ids from the root down, held as a list.</summary>
public struct CObjPath { internal IntPtr Ref; internal List<uint> Ids => Module1.Target(Ref) as List<uint>; }

/// <summary>One object id of a path.</summary>
public struct CObjID
{
    internal uint Id;

    public CObjID(uint id)
    {
        Id = id;
    }
}

public unsafe struct _GUID
{
    public fixed byte Bytes[16];
}

public struct CCPRTObjectAllocator { public struct CCPRTObjectNewDelete { } }
public struct CCPRTOAllocator { public struct CCPRTONewDelete { } }
public struct CCPNGOAllocator { public struct CCPNGONewDelete { } }
public struct CCPRTIAllocator { public struct CCPRTINewDelete { } }

/// <summary>Follows the order of ObjectChangeType.</summary>
public enum eObjectChangeType
{
    ObjectChange_None,
    ObjectChange_Added,
    ObjectChange_Deleted,
    ObjectChange_Modified,
    ObjectChange_DependentModified,
}

[Flags]
public enum eSourceCategory
{
    SourceCategory_Video = 0x1,
    SourceCategory_Audio = 0x2,
    SourceCategory_Virtual = 0x4,
}

public enum eTrimType
{
    TrimType_None,
    TrimType_Rec,
    TrimType_RecLimit,
}

namespace SmartPlayer
{
    public enum EPlayerStatus
    {
        PLAYER_LOADING,
        PLAYER_READY,
        PLAYER_PLAYING,
        PLAYER_PAUSED,
        PLAYER_PLAY_FINISH,
        PLAYER_CLOSED,
    }
}

namespace m
{
    public struct __clr_placement_new_t { }
}

namespace n
{
    public static class __l6
    {
        /// <summary>The smart-movie creation that reports its progress.</summary>
        public struct ProgressTarget { }
    }
}

namespace std
{
    /// <summary>The C++ runtime's array new/delete and the rectangle fill of an RGB buffer.</summary>
    public static unsafe class impl
    {
        public static class new_array
        {
            public static byte* new_array__(int size) => (byte*)System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
        }

        public static class delete_array
        {
            public static void delete_array__(void* p) => System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)p);
        }

        /// <summary>Fills the rectangle, clipped to the image, with white.</summary>
        public static void memset_rect_rgb(byte* buf, int width, int height, int bytesPerPixel, double left, double top, double rectWidth, double rectHeight)
        {
            for (int y = Math.Max(0, (int)top); y < Math.Min(height, (int)(top + rectHeight)); y++)
            {
                for (int x = Math.Max(0, (int)left) * bytesPerPixel; x < Math.Min(width, (int)(left + rectWidth)) * bytesPerPixel; x++)
                {
                    buf[y * width * bytesPerPixel + x] = 0xFF;
                }
            }
        }
    }
}
