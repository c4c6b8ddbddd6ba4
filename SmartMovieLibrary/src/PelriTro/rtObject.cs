/*
 * Wraps a native object handle and hands out typed wrappers over the same object through As<T>,
 * keeping each one per type by weak reference. ObjectChanged rebinds the handle and drops the
 * entries whose wrappers were collected. It then passes the change on to the live wrappers and
 * raises Changed with them. Dispose releases the handle even if the managed cleanup throws.
 */
using System;

using System.Collections.Generic;
using System.Threading;
using SmartMovie;


namespace PelriTro
{
    unsafe public partial class rtObject : INotifyingRTObjectWrapper, IDisposable
    {
        protected readonly RtObjectHandle _pObj;
        private int _threadId;

        /// <summary>
        /// Typed wrappers cached weakly by their type, so the cache alone does not keep a wrapper
        /// alive.
        /// </summary>
        private Dictionary<Type, WeakReference> _pInterfaces;
        private List<WeakReference> _pClients;
        private ExplicitWeakEvent<RTObjectWrapperEventArgs> _changedEvent;

        /// <summary>
        /// Takes its own reference to the native object; null leaves the wrapper empty.
        /// </summary>
        public rtObject(vfcore.NativeObject* pObj)
        {
            _pObj = new RtObjectHandle();
            _pObj.op_Assign(pObj);
            _threadId = Thread.CurrentThread.ManagedThreadId;
            _pInterfaces = new Dictionary<Type, WeakReference>();
            _pClients = new List<WeakReference>();
            _changedEvent = new ExplicitWeakEvent<RTObjectWrapperEventArgs>(true);
        }

        protected rtObject()
            : this(null)
        {
        }

        /// <summary>
        /// Returns the live wrapper of type T over this object, or binds a new one. When the
        /// object lacks T's interface, test gives back null where otherwise the cast throws.
        /// </summary>
        public T As<T>(bool test) where T : IRTObjectWrapper
        {
            WeakReference existing;
            // A cached wrapper is reused only while it is still alive; a collected one falls
            // through to a new wrapper that replaces its entry.
            if (_pInterfaces.TryGetValue(typeof(T), out existing) && existing.Target != null)
            {
                return (T)existing.Target;
            }
            // T needs a public parameterless constructor, because Activator.CreateInstance<T>
            // throws without one.
            T wrapper = Activator.CreateInstance<T>();
            vfcore.NativeObject* pObj = RtObjectHandle.op_MemberSelection(_pObj);
            if (!wrapper.IsAssignable(pObj))
            {
                (wrapper as IDisposable)?.Dispose();
                if (test)
                {
                    return default(T);
                }
                throw new InvalidCastException(GetType().Name + " is no " + typeof(T).Name);
            }
            wrapper.SetObject(pObj);
            _pInterfaces[typeof(T)] = new WeakReference(wrapper);
            System.GC.KeepAlive(this);
            return wrapper;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block releases the native handle even if the managed cleanup throws.
                try
                {
                    this.FinalDisposeManaged();
                }
                finally
                {
                    this._pObj.Dispose();
                }
            }
            else
            {
                this.FinalDisposeUnmanaged();
            }
        }
        private void FinalDisposeManaged()
        {
            this.FinalDisposeUnmanaged();
        }
        private void FinalDisposeUnmanaged()
        {
        }
        public virtual ExplicitWeakEvent<RTObjectWrapperEventArgs> Changed
        {
            get
            {
                return this._changedEvent;
            }
        }
        public virtual bool IsAssignable(vfcore.NativeObject* pObj)
        {
            // The base wrapper accepts any object; As<T> relies on overrides of this method to
            // reject objects that do not fit.
            return true;
        }
        public virtual void SetObject(vfcore.NativeObject* pObj)
        {
            this._pObj.op_Assign(pObj);
        }
        public virtual void ObjectChanged(vfcore.NativeObject* pObj, eObjectChangeType ctype, List<Object> customChangeInfos)
        {
            // Dead entries are collected here and removed after the loop, because removing from
            // _pInterfaces while enumerating its Keys throws.
            List<Type> invalidInterfaces = new List<Type>();
            List<IRTObjectWrapper> data = new List<IRTObjectWrapper>();
            // The handle is rebound before the wrappers are notified, so they see the new object.
            this._pObj.op_Assign(pObj);

            IRTObjectWrapper result = null;
            foreach (Type key in _pInterfaces.Keys)
            {
                result = (IRTObjectWrapper)_pInterfaces[key].Target;

                if(result == null)
                {
                    invalidInterfaces.Add(key);
                }
                else
                {
                    data.Add(result);
                }
            }

            foreach (Type invalidKey in invalidInterfaces)
            {
                _pInterfaces.Remove(invalidKey);
            }

            // The live wrappers are updated before Changed is raised, and the same list is passed
            // in the event arguments.
            foreach (IRTObjectWrapper interfaceWrapper in data)
            {
                interfaceWrapper.ObjectChanged(pObj, ctype, customChangeInfos);
            }

            this._changedEvent.Raise(this, new RTObjectWrapperEventArgs(ctype, this, data));
        }

        public T As<T>() where T : IRTObjectWrapper
        {
            return this.As<T>(false);
        }

        public bool IsKindOf(_GUID* classId)
        {
            // Asks the engine whether the underlying object is of the given class id or derives
            // from it.
            bool res = Module1.IsObjectKindOf(Module1.GetCrtObject(RtObjectHandle.op_MemberSelection(_pObj)), classId);
            System.GC.KeepAlive(this);
            return res;
        }

        protected virtual bool FinishConstruction(rtObject rtObject)
        {
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
