namespace SmartMovie {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using msclr;

  /// <summary>
  /// Weak event implementation that tracks which observers are registered and don't keep them alive by accident.
  /// </summary>
  /// <typeparam name="TWeakEventArgs">Type of the arguments for the weak event.</typeparam>
  /// <remarks>
  /// <para>
  /// Unlike the built-in Event class for CLR objects, this class explicitly uses dynamic event registration and does not
  /// store a reference to the observing object or event handler. This means that the observer does not need to explicitly
  /// unregister from this event, but does need to properly implement OnWeakEvent for the event class. If the object is deleted,
  /// this event will simply not have a reference anymore and multicasting will no be affected.
  /// </para>
  /// <para>
  /// Implementation details: Access to the observers collection is only synchronized if the event was created thread safe.
  /// Raising event is threadsafe from the outside if the observers are also threadsafe.
  /// </para>
  /// </remarks>
  public class ExplicitWeakEvent<TWeakEventArgs> {

    /// <summary>
    /// Interface declaration for any observer that wants to receive weak events.
    /// </summary>
    public interface IExplicitWeakEventObserver {
      /// <summary>
      /// This method implements the event handler callback for weak events. Each observer needs to implement this.
      /// </summary>
      /// <param name="sender">Reference to the object sending the event.</param>
      /// <param name="args">Event arguments template parameter passed with the event.</param>
      void OnWeakEvent(object sender, TWeakEventArgs args); 
    }

    /// <summary>
    /// List of all the observers currently monitoring this event.
    /// </summary>
    /// <remarks>
    /// We need to maintain a weak list of observers that does not keep the observers alive. Adding/Remove
    /// rebuilds the list.
    /// </remarks>
    private WeakList<IExplicitWeakEventObserver> _observers;

    /// <summary>
    /// Reference to the locking object to use ExplicitWeakEvents in a thread safe manner.
    /// </summary>
    private object _lock;

    /// <summary>
    /// Helper property to check whether this instance of the weak event is usable threadsafe or unsafe.
    /// </summary>
    /// <returns>True if lock calls are performed.</returns>
    public bool IsThreadSafe {
      get {
        return _lock != null;
      }
    }

    /// <summary>
    /// Constructor for thread safe sections.
    /// </summary>
    public ExplicitWeakEvent(bool threadSafe) {
      // A lock object exists only for thread-safe events. Otherwise Add and Remove run without any
      // synchronization.
      _observers = new WeakList<IExplicitWeakEventObserver>();
      if (threadSafe) {
        _lock = new object();
      }
      else {
        _lock = null;
      }
    }

    /// <summary>
    /// Add an observer to this event.
    /// </summary>
    /// <param name="observer">Observer implementing the required event handler.</param>
    public void Add(IExplicitWeakEventObserver observer) {
      // Without a lock, callers must not call Add or Remove concurrently. Each one copies the list
      // and assigns it back, so one change could overwrite the other.
      if (_lock != null) {
        lock (_lock) {
          __add(observer);
        }
      }
      else {
        __add(observer);
      }
    }

    /// <summary>
    /// Remove an observer from this event.
    /// </summary>
    /// <param name="observer">Observer which wants to be removed.</param>
    public void Remove(IExplicitWeakEventObserver observer) {
      if (_lock != null) {
        lock (_lock) {
          __remove(observer);
        }
      }
      else {
        __remove(observer);
      }
    }

    /// <summary>
    /// Raises the event for all registered observers.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="args">Arguments for the event handlers.</param>
    public void Raise(object sender, TWeakEventArgs args) {
      IEnumerator<IExplicitWeakEventObserver> iterator = null;
      IExplicitWeakEventObserver observer = null;
      try {
        // Iterate over the current list of observers. If either
        // addition or removal of observers occurs, they will create new lists that
        // we don't want to listen to anyway. This does not allow observers to
        // register in the middle of event handling.
        WeakList<IExplicitWeakEventObserver> observers = _observers;

        // No lock is held while handlers run. An observer removed during Raise may still be called
        // in this pass, and one added now is called only from the next Raise.
        iterator = observers.GetEnumerator();
        while (iterator.MoveNext()) {
          // The local holds a strong reference, so the observer cannot be collected while its
          // handler runs.
          observer = iterator.Current;

          // We will not call the event handler of an observer that has
          // been garbage collected.
          if (observer != null) {
            // An exception thrown by a handler stops delivery to the remaining observers and
            // reaches the caller. The finally block still disposes the enumerator.
            observer.OnWeakEvent(sender, args);
          }
        }
      }
      finally {
        if (iterator != null) {
          iterator.Dispose();
        }
      }
    }

    /// <summary>
    /// Internal helper to recreate the observers list and add a new observer to it.
    /// </summary>
    /// <param name="observer">Observer to add to the collection.</param>
    private void __add(IExplicitWeakEventObserver observer) {
      // The copy is modified instead of the published list, so a Raise already enumerating the old
      // list is never disturbed.
      WeakList<IExplicitWeakEventObserver> observers = _observers.GetRange(0, _observers.Count);
      // Adding the same observer twice registers it twice, and it is then called twice per Raise.
      observers.Add(observer);
      // Publishing is a single reference assignment, so a reader sees either the old list or the
      // new one.
      _observers = observers;
    }

    /// <summary>
    /// Internal helper to recreate the observers list and remove an observer from it.
    /// </summary>
    /// <param name="observer">Observer to remove from the collection.</param>
    private void __remove(IExplicitWeakEventObserver observer) {
      WeakList<IExplicitWeakEventObserver> observers = _observers.GetRange(0, _observers.Count);
      // Only the first matching entry is removed. For an observer that is not registered, the
      // published copy is unchanged.
      observers.Remove(observer);
      _observers = observers;
    }

  }
}
