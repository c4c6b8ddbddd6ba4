/*
 * Helpers that copy managed strings into unmanaged memory and free that memory later.
 * UnicodeStringMarshaler and BstrStringMarshaler allocate in their constructors and write the new
 * pointer to the caller's location. They free it through Dispose or the finalizer and zero the
 * handle afterwards. NativeBuffer frees its pointer through Module1.FreeMemory. marshal_context
 * holds nodes in a list and disposes each IDisposable one when it is disposed itself. It has no
 * finalizer, so nodes left undisposed rely on their own finalizers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr {
  internal struct _detail_class {
    public static string _safe_true = _detail_class.dummy_struct.dummy_string;
    public static string _safe_false = null;

    public struct dummy_struct {
      public static readonly string dummy_string = "";
    }
  }
}

namespace msclr.interop {

  /// <summary>
  /// Common base of the marshalling nodes kept alive by a marshal context.
  /// </summary>
  internal class context_node_base {
    public static bool _Needs_Context = true;

    public context_node_base() {
    }
  }

  /// <summary>
  /// Marshalling node owning a native character buffer.
  /// </summary>
  internal class NativeBuffer : context_node_base, IDisposable {
    private unsafe sbyte* _ptr;

    private void Destroy() {
      Release();
    }

    private unsafe void Release() {
      Module1.FreeMemory((void*)_ptr);
      // Keeps this object reachable until the free call returns, so the finalizer cannot run on it
      // while Release is still executing.
      GC.KeepAlive(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        Destroy();
      }
      else {
        Release();
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~NativeBuffer() {
      Dispose(false);
    }
  }

  /// <summary>
  /// Marshalling node copying a string into unmanaged Unicode memory.
  /// </summary>
  internal class UnicodeStringMarshaler : context_node_base, IDisposable {
    private IntPtr _ip;

    public unsafe UnicodeStringMarshaler(ushort** _to_object, string _from_object) {
      // The copy ends with a null character. A null string gives IntPtr.Zero, which Release then
      // skips.
      _ip = Marshal.StringToHGlobalUni(_from_object);
      *_to_object = (ushort*)_ip.ToPointer();
    }

    private void Destroy() {
      Release();
    }

    private void Release() {
      if (_ip != IntPtr.Zero) {
        Marshal.FreeHGlobal(_ip);
        // Zeroing the handle makes any later Release do nothing, so calling Dispose twice does not
        // free the memory twice.
        _ip = IntPtr.Zero;
      }
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        Destroy();
      }
      else {
        Release();
      }
    }

    public void Dispose() {
      Dispose(true);
      // Suppressing finalization after the memory has been freed stops the finalizer from
      // releasing it again.
      GC.SuppressFinalize(this);
    }

    ~UnicodeStringMarshaler() {
      Dispose(false);
    }
  }

  /// <summary>
  /// Keeps the marshalling nodes alive and releases them when disposed.
  /// </summary>
  internal class marshal_context : IDisposable {
    internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

    public marshal_context() {
    }

    private void CleanUp() {
      // Nodes are disposed in the order they were added. The list is not emptied, so each Dispose
      // call reaches every node again.
      foreach (object node in _clean_up_list) {
        IDisposable disposable = node as IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
    }

    /// <summary>
    /// No finalizer is declared here, so the false branch can only be reached from a derived class
    /// that calls it.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        CleanUp();
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Marshalling node copying a string into a BSTR.
  /// </summary>
  internal class BstrStringMarshaler : context_node_base, IDisposable {
    private IntPtr _ip;

    public unsafe BstrStringMarshaler(ushort** _to_object, string from) {
      // Memory from StringToBSTR must be released with FreeBSTR, as Release does, and not with
      // FreeHGlobal.
      _ip = Marshal.StringToBSTR(from);
      *_to_object = (ushort*)_ip.ToPointer();
    }

    private void Destroy() {
      Release();
    }

    private void Release() {
      if (_ip != IntPtr.Zero) {
        Marshal.FreeBSTR(_ip);
        _ip = IntPtr.Zero;
      }
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        Destroy();
      }
      else {
        Release();
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~BstrStringMarshaler() {
      Dispose(false);
    }
  }
}
