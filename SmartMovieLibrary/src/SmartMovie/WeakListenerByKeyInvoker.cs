using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartMovie
{
	/// <summary>
	/// Holds listeners through weak references, so registering here does not keep a listener alive.
	/// Dead entries are pruned when they are looked up or invoked.
	/// </summary>
	internal class WeakListenerByKeyInvoker<TKey, TWeakNotifyArgs>
	{
		public interface IWeakListener
		{
			void OnWeakNotification(TWeakNotifyArgs args);
		}

		private Dictionary<TKey, WeakReference> _typeToInterfaceDictionary;

		public WeakListenerByKeyInvoker()
		{
			_typeToInterfaceDictionary = new Dictionary<TKey, WeakReference>();
		}

		public IWeakListener SetKeyHandler(TKey key, IWeakListener handlingInterface)
		{
			lock (this) {
				IWeakListener handlingDelegate = null;
				WeakReference existingHandlerReference = null;

				// The old listener may already have been collected, in which case null is returned
				// even though the key existed.
				if (_typeToInterfaceDictionary.TryGetValue(key, out existingHandlerReference)) {
					// if we have te key in our dictionary remove it
					handlingDelegate = existingHandlerReference.Target as IWeakListener;
					_typeToInterfaceDictionary.Remove(key);
				}

				// add whatever is in incoming param
				_typeToInterfaceDictionary.Add(key, new WeakReference(handlingInterface));

				// return whatever was here
				return handlingDelegate;
			}
		}

		public IWeakListener RemoveKeyHandler(TKey key)
		{
			lock (this) {
				IWeakListener handlingDelegate = null;
				WeakReference existingHandlerReference = null;

				if (_typeToInterfaceDictionary.TryGetValue(key, out existingHandlerReference)) {
					// if we have te key in our dictionary remove it
					handlingDelegate = existingHandlerReference.Target as IWeakListener;
					_typeToInterfaceDictionary.Remove(key);
				}

				// return whatever was there
				return handlingDelegate;
			}
		}

		/// <summary>
		/// Returns false both when the key is missing and when its listener has been collected. A
		/// collected entry is removed as a side effect.
		/// </summary>
		public bool TryGetKeyHandler(TKey key, ref IWeakListener listener)
		{
			lock (this) {
				WeakReference existingHandlerReference = null;
				listener = null;

				if (_typeToInterfaceDictionary.TryGetValue(key, out existingHandlerReference) == true) {
					listener = existingHandlerReference.Target as IWeakListener;
					if (listener == null) {
						_typeToInterfaceDictionary.Remove(key);
						return false;
					} else {
						return true;
					}
				} else {
					return false;
				}
			}
		}

		public void InvokeAll(TWeakNotifyArgs args)
		{
			List<IWeakListener> listeners = new List<IWeakListener>();
			List<TKey> keysToRemove = new List<TKey>();

			lock (this) {
				// Dead keys are collected first and removed after the loop, because removing from
				// the dictionary while enumerating its keys would throw.
				foreach (TKey key in _typeToInterfaceDictionary.Keys) {
					WeakReference handlerWeakReference;

					handlerWeakReference = null;

					if (_typeToInterfaceDictionary.TryGetValue(key, out handlerWeakReference)) {
						IWeakListener handler = (IWeakListener)handlerWeakReference.Target;

						if (handler == null) {
							keysToRemove.Add(key);
						} else {
							listeners.Add(handler);
						}
					}
					// else, someone already took this key out of the
					// dictionary and we don't have to worry about it.

				}

				foreach (TKey key in keysToRemove) {
					_typeToInterfaceDictionary.Remove(key);
				}
			}

			// How do we not hold a lock while we are calling back to other modules?
			//
			// We have created our own snapshot of the current state of the dictionary
			// and then we unlock from the dictionary.
			//
			// However, any callback that messes with the dictionary will affect this invoke
			// since this invoke is still processing its callback. It is very important that
			// the module that is calling back knows when and in what thread context it is
			// being called back. The module doing a Remove or Set would expect this.

			foreach (IWeakListener listener in listeners) {
				// An exception from one listener is swallowed so the rest are still notified.
				try {
					listener.OnWeakNotification(args);
				} catch (Exception) {
					continue;
				}
			}
		}

		public void Invoke(TKey key, TWeakNotifyArgs args)
		{
			// Find the key and get this delegate out so we can call it.
			// Find it and don't remove it so it still can get called in the future

			WeakReference existingHandlerWeakReference = null;
			IWeakListener existingHandler = null;

			lock (this) {
				if (_typeToInterfaceDictionary.TryGetValue(key, out existingHandlerWeakReference)) {
					// good, it is still in the dictionary so we can get the reference to the delegate
				} else {
					return;
				}

				// Still under the lock, so the dead entry removed is the one just read and not a
				// listener another thread set meanwhile.
				existingHandler = (IWeakListener)existingHandlerWeakReference.Target;
				if (existingHandler == null) {
					// The delegate and its target are dead, remove it
					_typeToInterfaceDictionary.Remove(key);
					return;
				}
			}

			// and now we can call it
			existingHandler.OnWeakNotification(args);
		}
	}
}
