/*
 * Walks a WeakList by index. MoveNext moves a position that starts at -1 and reports whether it is
 * still below the list's Count, and Current reads the item at that position. Both throw
 * InvalidOperationException once the list's Changed flag is set. Reset clears that flag and
 * rewinds the position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SmartMovie
{
	internal partial class WeakList<TItem> : 
		BaseWeakCollection<TItem, EquatableWeakReferenceT<TItem>>, 
		IList<TItem> 
		where TItem : class
	{
		/// <summary>
		/// Enumerator for strongly typed WeakList
		/// </summary>
		private partial class WeakListEnumerator : 
			IEnumerator<TItem> 
		{
			private WeakList<TItem> _list;
			private int _index;

			public TItem generic_Current 
			{
				get 
				{
					// Current throws before the first MoveNext, after the end, or once the list
					// reports a change.
					if (_index < 0 || _index >= _list.Count || _list.Changed) 
					{
						throw new InvalidOperationException();
					}

					return _list[_index];
				}
			}

			public object oldstyle_Current 
			{
				get 
				{
					return generic_Current;
				}
			}

			TItem IEnumerator<TItem>.Current 
			{
				get { return generic_Current; }
			}

			object IEnumerator.Current 
			{
				get { return oldstyle_Current; }
			}

			public WeakListEnumerator(WeakList<TItem> list) 
			{
				_list = list;
				// A position of -1 sits before the first item, so the first MoveNext lands on
				// index 0.
				_index = -1;
			}

			private void ReleaseManaged() 
			{
			}

			public virtual void Reset() 
			{
				// The Changed flag belongs to the list, not to this enumerator, so clearing it
				// here lets enumeration start over.
				_list.Changed = false;
				_index = -1;
			}

			public virtual bool MoveNext() 
			{
				if (_list.Changed) 
				{
					throw new InvalidOperationException();
				}

				// With Count 2, the first two calls give indexes 0 and 1 and return true. The
				// third call gives 2 and returns false.
				_index = (_index) + 1;
				return _index < _list.Count;
			}

			protected virtual void Dispose(bool disposing) 
			{
				if (disposing) 
				{
					ReleaseManaged();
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
