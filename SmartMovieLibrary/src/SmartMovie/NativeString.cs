/*
 * Copies a native zero-terminated string into a managed string when constructed and keeps no
 * pointer to it, so the text stays usable after the native buffer is freed; op_Implicit returns
 * that copy.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartMovie
{

    public class NativeString : IDisposable
    {
        private string _str;

        private void ReleaseManaged()
        {
        }

        private NativeString()
        {
        }

        unsafe public NativeString(sbyte* pszStr)
        {
            var intPtr = new IntPtr(pszStr);
            this._str = Marshal.PtrToStringAnsi(intPtr);
        }

        unsafe public NativeString(ushort* pszStr)
        {
            var intPtr = new IntPtr(pszStr);
            // Auto decoding uses the platform's default character set rather than always reading
            // the buffer as UTF-16.
            this._str = Marshal.PtrToStringAuto(intPtr);
        }

        public string op_Implicit()
        {
            return this._str;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
