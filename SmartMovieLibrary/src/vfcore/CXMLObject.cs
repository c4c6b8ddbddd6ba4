/*
 * An eight-byte opaque value whose storage is set up by native code through InitializeNative.
 */
using System.Runtime.InteropServices;
using SmartMovie;

namespace vfcore
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct CXMLObject
    {
        private long _storage;

        public static unsafe void InitializeNative(CXMLObject* obj)
        {
            Module1.InitCXMLObject(obj);
        }
    }
}
