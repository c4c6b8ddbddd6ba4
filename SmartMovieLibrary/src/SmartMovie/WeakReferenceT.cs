namespace SmartMovie {
  using System;

  /// <summary>
  /// Typed wrapper class for WeakReference. This allows the BaseWeakCollection to expose
  /// a strongly typed interface.
  /// </summary>
  /// <typeparam name="T">Reference type of the target object of this WeakReference.</typeparam>
  internal class WeakReferenceT<T> : WeakReference where T : class {
    /// <summary>
    /// Get the target object of this WeakReference as type T.
    /// </summary>
    public virtual T Target {
      get {
        // Returns null once the target has been collected, so every caller has to check the result
        // before using it.
        return (T)base.Target;
      }
    }

    /// <summary>
    /// Constructor that accepts the target object to wrap in this instance of the WeakReference
    /// class.
    /// </summary>
    public WeakReferenceT(T target)
                    : base(target) {
    }
  }
}
