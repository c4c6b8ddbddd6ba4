using System;
using System.Collections.Generic;
using System.Security;

namespace SmartMovie
{
	/// <summary>
	/// Maps each key to at most one handler. Setting a key replaces its handler rather than
	/// combining delegates, so the caller gets back the one it displaced.
	/// </summary>
	public class DelegateByKeyInvoker<TKey, TDelegateArgsType>
	{
		public delegate void TypedArgsDelegate(TDelegateArgsType args);

		private Dictionary<TKey, TypedArgsDelegate> _typeToDelegateDictionary;

		public DelegateByKeyInvoker()
		{
			_typeToDelegateDictionary = new Dictionary<TKey, TypedArgsDelegate>();
		}

		public TypedArgsDelegate SetKeyHandler(TKey key, TypedArgsDelegate handlingDelegate)
		{
			// Locks on this instance, so outside code that locks the same object shares the lock.
			lock (this) {
				TypedArgsDelegate existingHandler = null;

				// Returns null when the key was not present, so callers can tell a first
				// registration from a replacement.
				if (_typeToDelegateDictionary.TryGetValue(key, out existingHandler)) {
					// if we have te key in our dictionary remove it
					_typeToDelegateDictionary.Remove(key);
				}

				// add whatever is in incoming param
				_typeToDelegateDictionary.Add(key, handlingDelegate);

				// return whatever was there
				return existingHandler;
			}
		}

		public TypedArgsDelegate RemoveKeyHandler(TKey key)
		{
			lock (this) {
				TypedArgsDelegate existingHandler = null;

				if (_typeToDelegateDictionary.TryGetValue(key, out existingHandler)) {
					// if we have te key in our dictionary remove it
					_typeToDelegateDictionary.Remove(key);
				}

				// return whatever was there
				return existingHandler;
			}
		}

		public void InvokeAll(TDelegateArgsType args)
		{
			TypedArgsDelegate[] handlers;

			lock (this) {
				// take a copy so the handlers are called without holding the lock
				handlers = new TypedArgsDelegate[_typeToDelegateDictionary.Values.Count];
				_typeToDelegateDictionary.Values.CopyTo(handlers, 0);
			}

			// Handlers run outside the lock, so a handler may set or remove keys without
			// deadlocking; such changes do not affect this pass.
			foreach (TypedArgsDelegate handler in handlers) {
				try {
					handler(args);
				} catch (Exception) {
					continue;
				}
			}
		}

		public void Invoke(TKey key, TDelegateArgsType args)
		{
			TypedArgsDelegate existingHandler = null;

			lock (this) {
				if (_typeToDelegateDictionary.TryGetValue(key, out existingHandler) == false) {
					// There was not one 
					return;
				}
			}

			// There was one
			existingHandler(args);
		}
	}
}
