/*
 * Keeps one process-wide registry of instances, held through weak references, so that DisposeAll
 * can dispose whichever ones are still alive in a single pass. AddInstance stores the index
 * returned by the registry in the instance's Index, and RemoveInstance uses that index to drop the
 * entry. DisposeAll sets the static field to null under the lock, after which AddInstance and
 * RemoveInstance return without doing anything. It then disposes each live target that implements
 * IDisposable and clears the detached registry.
 */
using System;

public class CDisposableInstance : IDisposableInstance {
  private ulong _index;

  public virtual ulong Index {
    get { return _index; }
    set { _index = value; }
  }

  public CDisposableInstance() {
  }
}

public class DisposableInstanceTracker
{
  public static void AddInstance(IDisposableInstance instance) {
    // Read once, so DisposeAll detaching the tracker after the check leaves nothing null to lock.
    SmartMovie.IndexedInstanceTracker<System.WeakReference> tracker = _instanceTracker;
    if (tracker == null) {
      return;
    }
    lock (tracker) {
      // Checked again inside the lock because DisposeAll may null the field between the unlocked
      // read and taking the lock.
      if (_instanceTracker == null) {
        return;
      }
      // The weak reference keeps registration from holding the instance alive, so a collected
      // instance is simply skipped by DisposeAll.
      System.WeakReference weakRef = new System.WeakReference(instance);
      instance.Index = _instanceTracker.Add(weakRef);
    }
  }

  public static void RemoveInstance(IDisposableInstance instance) {
    SmartMovie.IndexedInstanceTracker<System.WeakReference> tracker = _instanceTracker;
    if (tracker == null) {
      return;
    }
    lock (tracker) {
      if (_instanceTracker == null) {
        return;
      }
      _instanceTracker.Remove(instance.Index);
    }
  }

  public static void DisposeAll() {
    // Detach the instance tracker first so that instances removing themselves while being disposed are ignored.
    SmartMovie.IndexedInstanceTracker<System.WeakReference> trackerCopy = null;
    if (_instanceTracker == null) {
      return;
    }
    lock (_instanceTracker) {
      trackerCopy = _instanceTracker;
      _instanceTracker = null;
    }
    if (trackerCopy != null) {
      foreach (System.WeakReference weakRef in trackerCopy) {
        if (weakRef != null) {
          object instanceObj = weakRef.Target;
          if (instanceObj != null) {
            IDisposable instance = instanceObj as IDisposable;
            if (instance != null) {
              instance.Dispose();
            }
          }
        }
      }
      trackerCopy.Clear();
    }
  }

  public DisposableInstanceTracker() {
  }

  /// <summary>
  /// Non-null from type initialization until DisposeAll runs; no shown code sets it again
  /// afterwards.
  /// </summary>
  private static SmartMovie.IndexedInstanceTracker<System.WeakReference> _instanceTracker = new SmartMovie.IndexedInstanceTracker<System.WeakReference>();
}
