// Stands in for the native engine's array of record ids (vfcore.CPUIntArray with its bases
// CPMemory and CPDynArray) that ResultsArray wraps, Module1's native functions on it, and the
// native end of the database notifications (HandleAssetDbNotification). An array's items are a managed list held
// through a GC handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SmartMovie;

namespace vfcore
{
    internal struct CPMemory
    {
        public IntPtr Items;
    }

    internal struct CPDynArray
    {
        public IntPtr Items;
    }

    internal struct CPUIntArray
    {
        public IntPtr Items;
    }
}

internal partial class Module1
{
    private static unsafe List<uint> Items(void* array)
    {
        return (List<uint>)GCHandle.FromIntPtr(((vfcore.CPMemory*)array)->Items).Target;
    }

    internal static unsafe vfcore.CPUIntArray* NewUIntArray()
    {
        vfcore.CPUIntArray* array = (vfcore.CPUIntArray*)Marshal.AllocHGlobal(sizeof(vfcore.CPUIntArray));
        array->Items = GCHandle.ToIntPtr(GCHandle.Alloc(new List<uint>()));
        return array;
    }

    internal static unsafe void DeleteUIntArray(vfcore.CPUIntArray* array)
    {
        GCHandle.FromIntPtr(array->Items).Free();
        Marshal.FreeHGlobal((IntPtr)array);
    }

    internal static unsafe void CopyUIntArray(vfcore.CPUIntArray* d, vfcore.CPUIntArray* src)
    {
        List<uint> items = Items(d);
        items.Clear();
        items.AddRange(Items(src));
    }

    internal static unsafe void ClearMemory(vfcore.CPMemory* d) => Items(d).Clear();

    internal static unsafe void RemoveDynArrayItem(vfcore.CPDynArray* d, uint index) => Items(d).RemoveAt((int)index);

    internal static unsafe void InsertUIntArrayItem(vfcore.CPUIntArray* d, uint index, uint value) => Items(d).Insert((int)index, value);

    internal static unsafe void AddUIntArrayItem(vfcore.CPUIntArray* d, uint value) => Items(d).Add(value);

    internal static unsafe uint GetDynArrayCount(vfcore.CPDynArray* d) => (uint)Items(d).Count;

    internal static unsafe uint GetUIntArrayItem(vfcore.CPUIntArray* d, uint index) => Items(d)[(int)index];

    /// <summary>
    /// Hands a database notification to the FileCenterAssetDb of the wrapper, as AssetDbChanged.
    /// </summary>
    internal static unsafe void HandleAssetDbNotification(AssetDbNotificationWrapper* notificationWrapper, uint dwReason, void* lpParam)
    {
        FileCenterAssetDb assetDb = GCHandle.FromIntPtr(notificationWrapper->Target).Target as FileCenterAssetDb;
        assetDb?.RaiseEvent(new AssetDbChangedEventArgs());
    }
}
