namespace SmartMovie {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Base weak collection class which implements the typed methods of the ICollection interface which
  /// can be used as either readonly or not. Implementing classes need to provide GetEnumerator, CreateWeakReference and
  /// GetInternalCollection.
  /// </summary>
  /// <typeparam name="TItem">Type of items to store in the collection.</typeparam>
  /// <typeparam name="TWeakReference">Implementation of the weak referencing to use in the collection.</typeparam>
  internal abstract class BaseWeakCollection<TItem, TWeakReference >
                            : ICollection<TItem>
                            where TItem : class
                            where TWeakReference : WeakReferenceT<TItem> {
    /// <summary>
    /// Delegate the ICollection<TItem> interface to get the GetEnumerator method.
    /// </summary>
    /// <returns>Enumerator of the collection.</returns>
    public abstract IEnumerator<TItem> GetEnumerator();

    /// <summary>
    /// Delegate to create an IWeakReference implementation for a specific type.
    /// </summary>
    /// <param name="item">Item which should be referenced.</param>
    /// <returns>Wrapping class for a weak reference.</returns>
    public abstract WeakReferenceT<TItem> CreateWeakReference(TItem item);

    /// <summary>
    /// Delegate to get the internal collection interface.
    /// </summary>
    public abstract ICollection<WeakReferenceT<TItem>> GetInternalCollection();

    /// <summary>
    /// Gets the number of elements contained in this collection. Total number of initialized instances.
    /// </summary>
    public virtual int Count {
      get {
        // Counts every stored reference, including those whose targets are already collected, so
        // it can be larger than the number of live items enumerated.
        return GetInternalCollection().Count; }
    }

    /// <summary>
    /// Property to determine whether changes can be made to the collection.
    /// </summary>
    /// <returns>Returns true if changes can be made to the collection.</returns>
    public virtual bool IsReadOnly {
      get {
        return GetInternalCollection().IsReadOnly; }
    }

    /// <summary>
    /// Flag used to track dictionary changes during enumeration.
    /// </summary>
    private bool _changed = false;

    /// <summary>
    /// Changed property used for checking out iterator invalidation conditions due to changes to the collection
    /// while iterating over it.
    /// </summary>
    protected bool Changed {
      get {
        return _changed; }
      set {
        _changed = value; }
    }

    /// <summary>
    /// Implementation of the Add method of the ICollection<TItem> interface which is used both as
    /// readonly collection or not.
    /// </summary>
    /// <param name="item">Item to add to the collection.</param>
    public virtual void Add(TItem item) {
      // Every mutating call sets this flag and GetEnumerator clears it, so an enumeration can tell
      // that the collection changed after it started.
      Changed = true;
      GetInternalCollection().Add(this.CreateWeakReference(item)); }

    /// <summary>
    /// Removes all the instances from the collection.
    /// </summary>
    public virtual void Clear() {
      Changed = true;
      GetInternalCollection().Clear(); }

    /// <summary>
    /// Checks the existence of an item in the collection.
    /// </summary>
    /// <param name="item">Item to check whether its contained in the collection.</param>
    /// <returns>True if the item is in the collection.</returns>
    public virtual bool Contains(TItem item) {
      // Matching relies on the Equals of the stored references, which compare targets by identity.
      // A plain WeakReference compares by wrapper identity, so the fresh lookup wrapper would
      // never match.
      return GetInternalCollection().Contains(this.CreateWeakReference(item));
    }

    /// <summary>
    /// Copies all elements from this collection.
    /// </summary>
    /// <param name="array">Array to copy into starting at arrayIndex.</param>
    /// <param name="arrayIndex">First index in array where the elements from this collection should be
    /// copied into.</param>
    public virtual void CopyTo(TItem[] array, int arrayIndex) {
      int i = 0;
      int valueSpanEnd = Count;
      foreach (WeakReferenceT<TItem> weakItem in GetInternalCollection()) {
        TItem item = weakItem.Target;
        if (item != null) {
          array[i + arrayIndex] = item;
          i++;
        }
      }
      // Collected entries are skipped, so live items are packed at the front and the remaining
      // slots up to Count are set to null. For example, with 3 references of which 1 is collected,
      // slots arrayIndex and arrayIndex+1 hold items and arrayIndex+2 is null. The array needs
      // room for Count entries from arrayIndex.
      while (i < valueSpanEnd) {
        array[i + arrayIndex] = default(TItem);
        i++;
      }
    }

    /// <summary>
    /// Remove an item from the collection.
    /// </summary>
    /// <param name="item">Item to remove from the collection.</param>
    /// <returns>True if the item was actually contained in the collection.</returns>
    public virtual bool Remove(TItem item) {
      Changed = true;
      return GetInternalCollection().Remove(this.CreateWeakReference(item)); }

    /// <summary>
    /// Removes all the weak references without targets.
    /// </summary>
    public virtual void Compress() {
      Changed = true;
      // A reference with a null target equals every stored entry whose target has been collected.
      // Each Remove drops one such entry, and the loop repeats until none is left.
      EquatableWeakReferenceT<TItem> weakRef = new EquatableWeakReferenceT<TItem>(default(TItem));
      while (GetInternalCollection().Remove(weakRef));
    }

    /// <summary>
    /// Non-generic enumerator of the collection.
    /// </summary>
    /// <returns>Enumerator of the collection.</returns>
    protected virtual IEnumerator IEnumerator_GetEnumerator() {
      return GetEnumerator();
    }

    /// <summary>
    /// Routes the non-generic enumerator through the protected virtual method so subclasses can
    /// change both enumerators in one place.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() {
      return this.IEnumerator_GetEnumerator();
    }
  }
}
