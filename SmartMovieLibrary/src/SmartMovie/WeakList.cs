namespace SmartMovie {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// List implementation that works on weak references to objects.
  /// </summary>
  /// <typeparam name="TItem">Type of object to reference weakly.</typeparam>
  internal partial class WeakList<TItem> : BaseWeakCollection<TItem, EquatableWeakReferenceT<TItem>>, IList<TItem> where TItem : class {
    /// <summary>
    /// Internal list to store the weak references.
    /// </summary>
    private List<WeakReferenceT<TItem>> _list = new List<WeakReferenceT<TItem>>();

    /// <summary>
    /// Indexer property to retrieve the object at a specific position.
    /// </summary>
    /// <param name="index">Index of the item to return.</param>
    /// <returns>Object reference at the given position (as long as it has not been collected).</returns>
    public virtual TItem this[int index] {
      // Returns null for a collected entry. Collected entries keep their slot until removed, so
      // indices do not shift on their own.
      get { return (_list[index].Target); }
      // Stores an equatable wrapper so IndexOf, Contains and Remove can still match this slot by
      // target.
      set { _list[index] = new EquatableWeakReferenceT<TItem>(value); }
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public WeakList() {
    }

    /// <summary>
    /// Retrieve the index of an object in the list.
    /// </summary>
    /// <param name="item">Item to find.</param>
    /// <returns>Index of the element in the list or -1.</returns>
    public virtual int IndexOf(TItem item) {
      // Matches by target identity. Searching for null finds the first entry whose target has been
      // collected.
      return _list.IndexOf(new EquatableWeakReferenceT<TItem>(item));
    }

    /// <summary>
    /// Insert a given item into the list at a given position.
    /// </summary>
    /// <param name="index">First free index where to place the element.</param>
    /// <param name="item">Item to store.</param>
    public virtual void Insert(int index, TItem item) {
      _list.Insert(index, new EquatableWeakReferenceT<TItem>(item)); }

    /// <summary>
    /// Remove the element at a given position.
    /// </summary>
    /// <param name="index">Index of the element to remove.</param>
    public virtual void RemoveAt(int index) {
      _list.RemoveAt(index);
    }

    /// <summary>
    /// Delegation of the type save GetEnumerator method from the base class to the internal implementation.
    /// </summary>
    /// <returns>Enumerator object.</returns>
    public override IEnumerator<TItem> GetEnumerator() {
      // Clears the change flag so the new enumeration starts from an unmodified state.
      Changed = false;
      return new WeakListEnumerator(this);
    }

    /// <summary>
    /// Retrieve a sublist from this list.
    /// </summary>
    /// <param name="index">Start index of the sublist in this hash.</param>
    /// <param name="count">Number of elements to copy into the new list.</param>
    /// <returns>A weak list which is referencing the same elements as this instance.</returns>
    public WeakList<TItem> GetRange(int index, int count) {
      WeakList<TItem> newList = new WeakList<TItem>();
      // The second argument acts as an exclusive end index: entries index through count - 1 are
      // copied. With index 0, as ExplicitWeakEvent calls it, this is the same as a length.
      newList._list.Capacity = count - index;
      for (int i = index; i < count; ++i) {
        // The wrapper objects themselves are shared with the new list, and collected entries are
        // carried over as they are.
        newList._list.Add(this._list[i]);
      }
      return newList;
    }

    public override WeakReferenceT<TItem> CreateWeakReference(TItem item) {
      return new EquatableWeakReferenceT<TItem>(item); }

    public override ICollection<WeakReferenceT<TItem>> GetInternalCollection() {
      return _list; }
  }
}
