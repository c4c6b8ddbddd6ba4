// Stands in for the native media database's structs and functions that Module1 and ResultsArray
// call: the notification wrapper (a slot holding the handler a notification goes to) and the
// record id array (a slot holding a list). Minimal; the database stand-in replaces this file.
using System;
using System.Collections.Generic;

namespace vfcore
{
    public struct CPUIntArray { internal IntPtr Ref; internal List<uint> Items => Module1.Target(Ref) as List<uint>; }
    public struct CPMemory { internal IntPtr Ref; }
    public struct CPDynArray { internal IntPtr Ref; }
}

public struct AssetDbNotificationWrapper { internal IntPtr Ref; internal Action<uint, IntPtr> Handler => Module1.Target(Ref) as Action<uint, IntPtr>; }

internal partial class Module1
{
    /// <summary>Hands the notification to the wrapper's handler.</summary>
    internal static unsafe void aqv(AssetDbNotificationWrapper* wrapper, uint reason, void* param) => wrapper->Handler?.Invoke(reason, (IntPtr)param);

    internal static unsafe void clg(vfcore.CPUIntArray* array, vfcore.CPUIntArray* source) => Set(array, new List<uint>(source->Items));

    internal static unsafe void clk(vfcore.CPMemory* array) => ((vfcore.CPUIntArray*)array)->Items.Clear();

    internal static unsafe void cli(vfcore.CPDynArray* array, uint index) => ((vfcore.CPUIntArray*)array)->Items.RemoveAt((int)index);

    internal static unsafe uint cff(vfcore.CPDynArray* array) => (uint)((vfcore.CPUIntArray*)array)->Items.Count;
}
