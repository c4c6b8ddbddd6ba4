// Stands in for Module1's native functions of the engine behind part 007 (the database's are in
// Database*.cs). Every handle is an 8-byte slot from the native heap that holds a GCHandle
// of an engine object (EngineObjects.cs) or is zero: allocating gives an empty slot, assigning
// copies the reference (a typed assign such as AssignRtObjectRef, the sequence interface, stays empty when the
// object does not have that interface), releasing and resetting empty the slot, and the Delete
// functions of the handle classes also free the slot. Object paths are slots holding a list of
// ids. The allocators are fixed-size tags over the same heap.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SmartMovie;
using vfcore;

internal partial class Module1
{
    internal static unsafe void* ObjectAllocator;
    internal static unsafe void* RtoAllocator;
    internal static unsafe void* NgoAllocator;
    internal static unsafe void* RtiAllocator;
    /// <summary>The LCID the engine's texts follow.</summary>
    internal static int UILanguage;

    #region Slots

    internal static object Target(IntPtr handle) => handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target;

    internal static unsafe object Target(void* slot) => slot == null ? null : Target(*(IntPtr*)slot);

    internal static unsafe void Set(void* slot, object target)
    {
        Release(slot);
        if (target != null)
        {
            *(IntPtr*)slot = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        }
    }

    internal static unsafe void Release(void* slot)
    {
        if (slot != null && *(IntPtr*)slot != IntPtr.Zero)
        {
            GCHandle.FromIntPtr(*(IntPtr*)slot).Free();
            *(IntPtr*)slot = IntPtr.Zero;
        }
    }

    /// <summary>Copies the reference when the object is of the interface type, else empties the slot.</summary>
    private static unsafe void Assign<TInterface>(void* slot, void* other)
    {
        object target = Target(other);
        Set(slot, target is TInterface ? target : null);
    }

    internal static unsafe T* NewHandle<T>() where T : unmanaged
    {
        IntPtr* slot = (IntPtr*)Marshal.AllocHGlobal(8);
        *slot = IntPtr.Zero;
        return (T*)slot;
    }

    internal static unsafe void delete(void* p, ulong size) => Marshal.FreeHGlobal((IntPtr)p);

    #endregion

    #region Handles

    internal static unsafe NativeObject* NewRtObjectWrapper() => NewHandle<NativeObject>();
    internal static unsafe RawClipObjectHandle* NewRawClipObjectHandle() => NewHandle<RawClipObjectHandle>();
    internal static unsafe ExternalMediaObjectHandle* NewExternalMediaObjectHandle() => NewHandle<ExternalMediaObjectHandle>();
    internal static unsafe RtObjectRef* NewRtObjectRef() => NewHandle<RtObjectRef>();
    internal static unsafe TrackObjectHandle* NewTrackObjectHandle() => NewHandle<TrackObjectHandle>();
    internal static unsafe NgObjectRef* NewNgObjectRef() => NewHandle<NgObjectRef>();

    internal static unsafe void DeleteRtObjectWrapper(NativeObject* p) { ReleaseRtObjectWrapper(p); delete(p, 8UL); }
    internal static unsafe void DeleteRawClipObjectHandle(RawClipObjectHandle* p) { ReleaseRawClipObject(p); delete(p, 8UL); }
    internal static unsafe void DeleteExternalMediaObjectHandle(ExternalMediaObjectHandle* p) { ReleaseExternalMediaObject(p); delete(p, 8UL); }
    internal static unsafe void DeleteRtObjectRef(RtObjectRef* p) { ReleaseRtObjectRef(p); delete(p, 8UL); }
    internal static unsafe void DeleteTrackObjectHandle(TrackObjectHandle* p) { ReleaseTrackObject(p); delete(p, 8UL); }
    internal static unsafe void DeleteNgObjectRef(NgObjectRef* p) { ReleaseNgObjectRef(p); delete(p, 8UL); }

    internal static unsafe void AssignRtObjectRef(RtObjectRef* p, RtObjectRef* other) => Assign<EngineSequence>(p, other);
    internal static unsafe void AssignTrackObject(TrackObjectHandle* p, TrackObjectHandle* other) => Assign<EngineTrack>(p, other);
    internal static unsafe void AssignRawClipObject(RawClipObjectHandle* p, RawClipObjectHandle* other) => Assign<EngineClip>(p, other);
    internal static unsafe void AssignExternalMediaObject(ExternalMediaObjectHandle* p, ExternalMediaObjectHandle* other) => Assign<EngineClip>(p, other);
    internal static unsafe void AssignNgObjectRef(NgObjectRef* p, CPRTObject* other) => Assign<object>(p, other);
    internal static unsafe void AssignCPRTObject(CPRTObject* p, CPRTObject* other) => Assign<object>(p, other);
    internal static unsafe void AssignCPObjectMemory(CPObjectMemory* p, CPObjectMemory* other) => Assign<object>(p, other);
    internal static unsafe void AssignBjObjectHandle(BjObjectHandle* p, BjObjectHandle* other) => Assign<object>(p, other);

    internal static unsafe void ReleaseCPRTObject(CPRTObject* p) => Release(p);
    internal static unsafe void ResetCPRTObject(CPRTObject* p) => Release(p);
    internal static unsafe void ReleaseCPObjectMemory(CPObjectMemory* p) => Release(p);
    internal static unsafe void ResetCPObjectMemory(CPObjectMemory* p) => Release(p);
    internal static unsafe void ReleaseCPNGObject(CPNGObject* p) => Release(p);
    internal static unsafe void ResetCPNGObject(CPNGObject* p) => Release(p);
    internal static unsafe void ReleaseCNGDocument(CNGDocument* p) => Release(p);
    internal static unsafe void ReleaseBjObjectHandle(BjObjectHandle* p) => Release(p);
    internal static unsafe void ReleaseSampleSlot(SampleSlot* p) => Release(p);
    internal static unsafe void ReleaseFlObjectHandle(FlObjectHandle* p) => Release(p);
    internal static unsafe void ReleasePlayerSlot(PlayerSlot* p) => Release(p);

    /// <summary>True when the handle holds an object.</summary>
    internal static unsafe bool HoldsObject(CPRTObject* p) => Target(p) != null;

    internal static unsafe CRTObject* AsCRTObject(CPRTObject* p) => Target(p) == null ? null : (CRTObject*)p;

    /// <summary>The document the memory object holds, or null.</summary>
    internal static unsafe CNGDocument* AsCNGDocument(ObjectMemoryHandle* p) => Target(p) is EngineDocument ? (CNGDocument*)p : null;

    /// <summary>True when the object's class, or a class it derives from, has the GUID.</summary>
    internal static unsafe bool IsObjectKindOf(CRTObject* p, _GUID* classId)
    {
        Guid id = *(Guid*)classId;
        for (Type type = Target(p)?.GetType(); type != null; type = type.BaseType)
        {
            if (type.GUID == id)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Allocators, memory, time

    /// <summary>A fixed-size allocator: a tag holding the block size.</summary>
    internal static unsafe void* NewFixedAllocator(ulong blockSize)
    {
        ulong* allocator = (ulong*)Marshal.AllocHGlobal(8);
        *allocator = blockSize;
        return allocator;
    }

    internal static unsafe void FreeAllocation(void* allocator, void* p) => Marshal.FreeHGlobal((IntPtr)p);

    internal static unsafe void FreeMemory(void* p) => Marshal.FreeHGlobal((IntPtr)p);

    internal static unsafe void InitCXMLObject(CXMLObject* p) => *(long*)p = 0;

    internal static void SetUILanguage(int lcid) => UILanguage = lcid;

    internal static unsafe bool IsTimeAssigned(mtime* t) => !double.IsNaN(t->Value);

    internal static unsafe double GetTimeSeconds(mtime* t) => t->Value;

    #endregion

    #region Object paths

    internal static unsafe CObjPath* NewObjPath()
    {
        CObjPath* path = NewHandle<CObjPath>();
        Set(path, new List<uint>());
        return path;
    }

    internal static unsafe void DeleteObjPath(CObjPath* path)
    {
        Release(path);
        delete(path, 8UL);
    }

    internal static unsafe void AssignObjPath(CObjPath* path, CObjPath* other) => Set(path, new List<uint>(other->Ids));

    /// <summary>Appends the ids up to the terminating zero.</summary>
    internal static unsafe void AppendObjPath(CObjPath* path, uint* ids)
    {
        for (; *ids != 0; ids++)
        {
            path->Ids.Add(*ids);
        }
    }

    internal static unsafe void AppendObjPath(CObjPath* path, CObjPath* other) => path->Ids.AddRange(other->Ids);

    internal static unsafe void AppendObjPath(CObjPath* path, CObjID* id) => path->Ids.Add(id->Id);

    internal static unsafe int GetObjPathLength(CObjPath* path) => path->Ids.Count;

    internal static unsafe uint GetObjPathElement(CObjPath* path, int index) => path->Ids[index];

    #endregion

    #region Documents

    internal static unsafe ObjectMemoryHandle* NewSequenceDocument(string name, uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat)
    {
        ObjectMemoryHandle* document = NewHandle<ObjectMemoryHandle>();
        Set(document, new EngineDocument(name, trackCount, videoFormat, audioFormat));
        return document;
    }

    internal static unsafe ObjectMemoryHandle* NewCutDocument(string name, CNGDocument* source, List<CutClipPos> ranges)
    {
        ObjectMemoryHandle* document = NewHandle<ObjectMemoryHandle>();
        Set(document, source->Object.Cut(name, ranges));
        return document;
    }

    /// <summary>Puts the object at the path into the handle; false when there is none.</summary>
    internal static unsafe bool FindObject(CNGDocument* document, CObjPath* path, NativeObject* found)
    {
        lock (document->Object)
        {
            Set(found, document->Object.Find(path->Ids));
        }
        return Target(found) != null;
    }

    /// <summary>Reports each object of the notification root to the callback with its path.</summary>
    internal static unsafe void EnumObjectChanges(CPNGObject* root, IObjectChangedCallback callback)
    {
        foreach (KeyValuePair<EngineObject, eObjectChangeType> change in ((EngineChangeSet)Target(root)).Changes)
        {
            CPNGObject changed = default(CPNGObject);
            Set(&changed, change.Key);
            fixed (uint* path = change.Key.Path.Concat(new uint[] { 0 }).ToArray())
            {
                callback.ObjectChangedCallback(path, &changed, change.Value);
            }
            Release(&changed);
        }
    }

    #endregion

    #region Exporter

    internal static unsafe ExporterWrapper* CreateExporter(CNGDocument* document, ExportSetting setting)
    {
        ExporterWrapper* exporter = NewHandle<ExporterWrapper>();
        Set(exporter, new EngineExporter(document->Object, setting));
        return exporter;
    }

    /// <summary>Stops the renderer and empties the handle; bit 0 of flags also frees it.</summary>
    internal static unsafe void FreeExporter(ExporterWrapper* exporter, uint flags)
    {
        exporter->Object?.Stop();
        Release(exporter);
        if ((flags & 1U) != 0U)
        {
            delete(exporter, 8UL);
        }
    }

    #endregion
}
