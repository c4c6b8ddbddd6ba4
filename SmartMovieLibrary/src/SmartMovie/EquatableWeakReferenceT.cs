namespace SmartMovie {
  using System;
  using System.Linq;

  /// <summary>
  /// Equatable weak reference class can be seperated from the normal weak reference class just to
  /// avoid cluttering the code. We don't need an equals method when iterating a collection and checking
  /// for null target.
  /// </summary>
  /// <typeparam name="T">Type of the target object in the weak reference.</typeparam>
  internal class EquatableWeakReferenceT<T> : WeakReferenceT<T> where T : class {

    public EquatableWeakReferenceT(T target)
                                : base(target) {
    }

    /// <summary>
    /// Implementation of the equals operator for a given WeakReference
    /// </summary>
    /// <param name="other">Other WeakReference object which might be wrapping the same target object.</param>
    /// <returns>True if the other object is equal to our target object.</returns>
    public override bool Equals(object other) {
      // A non-WeakReference argument is compared directly with the target, so a reference equals
      // its own target object. Two references whose targets are both collected are equal, and
      // Compress depends on that.
      WeakReference otherRef = other as WeakReference;
      if (otherRef == null) {
        return object.ReferenceEquals(other, this.Target);
      }
      return object.ReferenceEquals(otherRef.Target, this.Target);
    }
  }
}
