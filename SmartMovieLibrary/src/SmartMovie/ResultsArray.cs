/*
 * Owns one native unsigned-int array, created in the constructor through Module1 and freed at most
 * once by Dispose or the finalizer. Reads, inserts, deletes, copies and counts all pass the stored
 * pointer to Module1 functions, and each then calls GC.KeepAlive(this) so the finalizer cannot
 * free the array while a native call is still using it. After disposal the pointer is null.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SmartMovie
{
    internal enum DbRecordSortKey
    {
        Null,
    }

    internal enum DbRecordSortOrder
    {
        Null,
    }

    internal partial class ResultsArray : IDisposable
    {
        private DbRecordSortKey _level1Key;

        private DbRecordSortKey _level2Key;

        private DbRecordSortOrder _level1Order;

        private DbRecordSortOrder _level2Order;

        unsafe private vfcore.CPUIntArray* _array;

        unsafe public ResultsArray()
        {
            // The native array is allocated here, so every instance holds native memory until
            // Dispose or finalization.
            this._array = global::Module1.NewUIntArray();
        }

        /// <summary>
        /// Runs only if Dispose was not called, because Dispose() suppresses finalization; it frees
        /// the native array and touches no other managed object.
        /// </summary>
        ~ResultsArray()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Frees the native array; a second call finds it gone.
        /// </summary>
        unsafe private void FreeArray()
        {
            if (this._array != null)
            {
                global::Module1.DeleteUIntArray(this._array);
                this._array = null;
            }
        }

        unsafe public uint this[int index]
        {
            get
            {
                // The int index is reinterpreted as uint, so -1 reaches the native call as
                // 4294967295.
                uint result = global::Module1.GetUIntArrayItem(this._array, (uint)index);
                GC.KeepAlive(this);
                return result;
            }
        }

        private void DisposeManaged()
        {
            this.FreeArray();
        }

        unsafe public vfcore.CPUIntArray* GetArray()
        {
            // The raw pointer is returned without passing ownership; it is freed and set to null
            // when this object is disposed, so callers must not keep it past that.
            return this._array;
        }

        unsafe public void CopyFrom(vfcore.CPUIntArray* srcArray)
        {
            global::Module1.CopyUIntArray(this._array, srcArray);
            GC.KeepAlive(this);
        }

        unsafe public void CopyFrom(ResultsArray srcArray)
        {
            // A null srcArray throws NullReferenceException before any native call is made.
            global::Module1.CopyUIntArray(this._array, srcArray._array);
            GC.KeepAlive(this);
        }

        unsafe public void Clear()
        {
            // The array pointer is cast to vfcore.CPMemory*, the type the clearing function takes;
            // Delete and Count cast the same pointer to vfcore.CPDynArray* in the same way.
            global::Module1.ClearMemory((vfcore.CPMemory*)this._array);
            GC.KeepAlive(this);
        }

        unsafe public void Delete(int index)
        {
            global::Module1.RemoveDynArrayItem((vfcore.CPDynArray*)this._array, (uint)index);
            GC.KeepAlive(this);
        }

        unsafe public void Insert(int index, uint recordId)
        {
            global::Module1.InsertUIntArrayItem(this._array, (uint)index, recordId);
            GC.KeepAlive(this);
        }

        unsafe public void Add(uint recordId)
        {
            global::Module1.AddUIntArrayItem(this._array, recordId);
            GC.KeepAlive(this);
        }

        public void SetSortParameters(DbRecordSortKey level1Key, DbRecordSortOrder level1Order, DbRecordSortKey level2Key, DbRecordSortOrder level2Order)
        {
            this._level1Key = level1Key;
            this._level2Key = level2Key;
            this._level1Order = level1Order;
            this._level2Order = level2Order;
        }

        unsafe public uint Count
        {
            get
            {
                uint count = global::Module1.GetDynArrayCount((vfcore.CPDynArray*)this._array);
                GC.KeepAlive(this);
                return count;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both paths end in FreeArray: explicit disposal goes through DisposeManaged, and
            // finalization calls it directly.
            if (disposing)
            {
                this.DisposeManaged();
                return;
            }
            this.FreeArray();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
