/*
 * Helpers for handing managed strings to native code and releasing the native memory afterwards. A
 * marshal_context keeps a list of objects, and disposing it disposes, in list order, each entry
 * that implements IDisposable. wide_string_node copies a managed string into unmanaged memory as
 * UTF-16, writes that address into the caller's pointer slot, and frees the memory on disposal.
 * ansi_string_node releases its narrow string through Module1.delete.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace msclr
{
    namespace interop
    {
        internal unsafe class context_node_base
        {
            public context_node_base() { }
            /// <summary>
            /// Static, so it is one flag shared by every node type, and it starts true.
            /// </summary>
            public static Boolean _Needs_Context = true;
        }

        internal unsafe class marshal_context : IDisposable
        {
            /// <summary>
            /// Entries that do not implement IDisposable are skipped on disposal. The list is not
            /// cleared afterwards.
            /// </summary>
            internal readonly System.Collections.Generic.LinkedList<Object> _clean_up_list = new System.Collections.Generic.LinkedList<Object>();

            public marshal_context() { }

            void DisposeCleanUpList()
            {
                foreach (Object _obj in _clean_up_list)
                {
                    IDisposable _deletable = _obj as IDisposable;

                    if (_deletable != null)
                    {
                        _deletable.Dispose();
                    }
                }
            }

            /// <summary>
            /// When disposing is false nothing is released, so list entries are disposed only
            /// through Dispose().
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    DisposeCleanUpList();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }


        /// <summary>
        /// Wraps an unmanaged narrow string pointer; every release path passes _ptr to Module1.delete.
        /// </summary>
        internal unsafe class ansi_string_node : context_node_base, IDisposable
        {
            private sbyte* _ptr;

            void Destroy()
            {
                Module1.delete(_ptr);
                // Keeps this node reachable until Module1.delete has returned, so finalization cannot
                // run while the pointer is in use.
                GC.KeepAlive(this);
            }

            void Release()
            {
                Module1.delete(_ptr);
                GC.KeepAlive(this);
            }

            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    Module1.delete(_ptr);
                    GC.KeepAlive(this);
                }
                else
                {
                    Release();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        internal unsafe class wide_string_node : context_node_base, IDisposable
        {
            IntPtr _ip;

            /// <summary>
            /// The address written to *_to_object points into this node's allocation and is valid
            /// only until the node is disposed. A native caller must not keep it past that point.
            /// </summary>
            public wide_string_node(char** _to_object, String _from_object)
            {
                _ip = Marshal.StringToHGlobalUni(_from_object);
                *_to_object = (char*)_ip.ToPointer();
            }

            void Destroy()
            {
                Release();
            }

            void Release()
            {
                // The zero check skips freeing when there is no allocation.
                if (_ip != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_ip);
                }
            }

            /// <summary>
            /// Both branches call Release, so the unmanaged memory is freed whether or not managed
            /// disposal is under way.
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
            {
                if (disposing)
                {
                    Release();
                }
                else
                {
                    Release();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
