using System;
using System.Runtime.InteropServices;

namespace SmartMovie
{

    public class UnmanagedUnicodeString : IDisposable
    {
        private string _string;

        private IntPtr _ptr;

        private UnmanagedUnicodeString()
        {
        }

        /// <summary>
        /// Only stores the text. No native memory is allocated until op_Implicit runs.
        /// </summary>
        public UnmanagedUnicodeString(string @string)
        {
            this._string = @string;
        }

        /// <summary>
        /// The first call allocates a UTF-16 copy on the global heap and keeps its pointer in _ptr
        /// for Dispose to free; later calls return the same copy. Null text returns a null pointer
        /// and allocates nothing.
        /// </summary>
        public unsafe ushort* op_Implicit()
        {
            ushort* result;
            if (this._string != null)
            {
                if (this._ptr == IntPtr.Zero)
                {
                    this._ptr = Marshal.StringToHGlobalUni(this._string);
                }
                result = (ushort*)((void*)this._ptr);
            }
            else
            {
                result = (ushort*)((void*)IntPtr.Zero);
            }
            return result;
        }

        /// <summary>
        /// Skipped for null text because nothing was allocated. FreeHGlobal ignores a zero pointer
        /// if no conversion happened.
        /// </summary>
        private void FreeBuffer()
        {
            if (this._string != null)
            {
                Marshal.FreeHGlobal(this._ptr);
                this._ptr = IntPtr.Zero;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.FreeBuffer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
