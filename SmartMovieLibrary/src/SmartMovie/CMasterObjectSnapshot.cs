using System;
using System.Linq;
using PelriTro;

namespace SmartMovie
{
	// Argument sent to interface listeners
	public class CObjectChangedArgs
	{
		private eObjectChangeType _changeType;

		public CObjectChangedArgs(eObjectChangeType changeType)
		{
			_changeType = changeType;
		}

		public eObjectChangeType ObjectChangeType
		{
			get { return _changeType; }
		}
	}

	/// <summary>
	/// The snapshot that holds the object itself and dispatches interface lookups to the registered
	/// factories. Interfaces it creates are tracked only weakly.
	/// </summary>
	public class CMasterObjectSnapshot : CObjectSnapshot, ExplicitWeakEvent<RTObjectWrapperEventArgs>.IExplicitWeakEventObserver
	{
		private CMasterObjectSnapshot()
		{
		}

		/// <summary>
		/// Any failure here, including a null document or object, disposes the instance before the
		/// exception is rethrown.
		/// </summary>
		public CMasterObjectSnapshot(IDocumentInstance document, ngObject obj)
		{

			try {
				_pNGObject = obj;
				_id = _pNGObject.Id;
				_docVersion = document.DocumentVersion;
				_docInstanceId = document.InstanceId;
				_document = document;
				_activeInterfaces = new WeakListenerByKeyInvoker<Type, CObjectChangedArgs>();

				// Subscribes to the object's change notifications as the last step, so every field
				// is already set when a notification arrives.
				RegisterRTObjectWrapper(obj);
			} catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Built from an ID only, so _pNGObject, _document and _activeInterfaces stay null. Members
		/// that use them will throw on such an instance.
		/// </summary>
		public CMasterObjectSnapshot(NGID id)
		{
			try {
				_id = id;
			} catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// This is the primary way to check to see if an object supports a particular
		/// interface. If it is not viable to simply use the is keyword in C#/.net then
		/// this function will search the first item in the interface dictionary is a candidate
		/// and check the delegate for creating that interface.
		/// </summary>
		public override Boolean Is<T>()
		{
			CheckState();

			// First thing we want to do is to check our own IIdcResult in case we are
			// asked for it.
			Type type = typeof(T);
			// Checks are ordered from cheapest to most expensive; a factory is consulted only when
			// nothing closer answers.
			if (type.IsAssignableFrom(GetType()) == true) {
				return true;
			}

			if (OnTryCustomCast(type) == true) {
				return true; // The user has a way to query
			}

			// Finding an existing interface also prunes the entry if its listener has been
			// collected.
			if (FindExistingInterface<T>() == true) {
				return true; // we already have one
			}

			if (CanCreateInterface<T>() == true) {
				return true; // we can create one through a factory delegate
			}

			return false; // Nope not supported.
		}

		/// <summary>
		/// Returns this object as T: itself, an interface created earlier and still alive, or one
		/// a registered factory creates now; default(T) when T is not supported.
		/// </summary>
		public override T As<T>()
		{
			CheckState();
			if (this is T) {
				return (T)(object)this;
			}
			Object custom = OnCustomCast(typeof(T));
			if (custom != null) {
				return (T)custom;
			}
			WeakListenerByKeyInvoker<Type, CObjectChangedArgs>.IWeakListener existingInterface = null;
			if (_activeInterfaces.TryGetKeyHandler(typeof(T), ref existingInterface) == true) {
				return (T)existingInterface;
			}
			return CanCreateInterface<T>() ? CreateInterface<T>() : default(T);
		}

		public override ObjectType ObjectType
		{
			get
			{
				return _pNGObject.ObjectType;
			}
		}

		/// <summary>
		/// The master object changed: this snapshot and the interfaces created from it hear of it.
		/// </summary>
		public void OnWeakEvent(object sender, RTObjectWrapperEventArgs args)
		{
			if (args.ChangeType == eObjectChangeType.ObjectChange_Deleted) {
				OnNGObjectDeleted();
			} else {
				OnNGObjectChanged();
			}
			_activeInterfaces.InvokeAll(new CObjectChangedArgs(args.ChangeType));
		}

		/// <summary>
		/// This is the secondary way to check to see if an object is valid. 
		/// </summary>
		public override Boolean IsVersioned
		{
			get
			{
				CheckState();

				// An invalid ID means the snapshot is not versioned.
				return (_id.IsInvalid()) ? false : true;
			}
		}

		/// <summary>
		/// Returns the ID of the master object.
		/// Use IsVersioned to understand if the
		/// object is versioned or not. Version
		/// may tell you more about the master object
		/// than the ID will.
		/// </summary>
		public override ID ObjectId
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// The version number of the master object. Compare to the result of Version if you
		/// are looking at a master object version of this object.
		/// </summary>
		public override ChangeCount ObjectVersion
		{
			get
			{
				return _pNGObject.Version;
			}
		}

		/// <summary>
		/// This value is used to track when this snapshot was captured. The version value may always be zero, but this
		/// number will always uniquely identify the version of the object.
		/// </summary>
		public override UInt32 DocumentVersion
		{
			get
			{
				return _docVersion;
			}
		}

		/// <summary>
		/// This is the unique ID of the document.
		/// </summary>
		public override UInt32 DocumentInstanceId
		{
			get
			{
				CheckState();
				// _docInstanceId is 64-bit, so this cast keeps only its low 32 bits.
				return (UInt32)_docInstanceId;
			}
		}

		/// <summary>
		/// Returns the thread ID of the thread that this object is currently bound to. A thread ID
		/// of zero means that this object is not bound.
		/// </summary>
		public override int OwningThreadId
		{
			get
			{
				return GetOwningThreadId();
			}
		}

		/// <summary>
		/// Have we been destroyed?
		/// </summary>
		public override Boolean Valid
		{
			get
			{
				return ExternalInterfaceValid;
			}
		}

		/// <summary>
		/// Name of the object
		/// </summary>
		public override String Name
		{
			get
			{
				return MasterObject().Name;
			}
		}

		/// <summary>
		/// Unique Name of the object
		/// </summary>
		public override String UniqueName
		{
			get
			{
				return MasterObject().UniqueName;
			}
		}

		/// <summary>
		/// Returns the value of the named tag from the master object.
		/// </summary>
		/// <param name="tagName">tagName to query</param>
		/// <returns></returns>
		public override String GetMetadata(String tagName)
		{
			return MasterObject().GetMetadata(tagName);
		}

		/// <summary>
		/// Returns the document this snapshot was taken from.
		/// </summary>
		public override IDocumentInstance GetDocument()
		{
			return _document;
		}

		/// <summary>
		/// This function allows us to handle the casting from an IDC result to a more derived interface.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected override Object OnCustomCast(Type type)
		{
			return null;
		}

		/// <summary>
		/// This function lets us know if we can cast to an interface for this result object
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected override Boolean OnTryCustomCast(Type type)
		{
			return false;
		}

		/// <summary>
		/// This function fires when the object we are referring to has changed. Only called on master
		/// objects that are changing. Not called on deep copies.
		/// </summary>
		protected override void OnNGObjectChanged()
		{
		}

		/// <summary>
		/// This function fires when the object we are referring to is deleted from the change queue. Not called on deep copies.
		/// </summary>
		protected override void OnNGObjectDeleted()
		{
		}

		/// <summary>
		/// Returns the master object this snapshot refers to.
		/// </summary>
		public override ngObject MasterObject()
		{
			return _pNGObject;
		}

		protected virtual void RegisterRTObjectWrapper(INotifyingRTObjectWrapper wrapper)
		{
			wrapper.Changed.Add(this);
		}

		/// <summary>
		/// Checks to make sure that this instance is still valid. 
		/// Instances get invalidated to make sure that the memory backing
		/// this instance is not accessed beyond the life of the backing.
		/// </summary>
		/// <returns>True if we are still valid. False if this is not valid and can no longer be used</returns>
		protected override Boolean CheckState()
		{
			return base.CheckState();
		}


		protected virtual Boolean FindExistingInterface<T>()
		{
			WeakListenerByKeyInvoker<Type, CObjectChangedArgs>.IWeakListener existingInterface = null;

			// Only a listener that is still alive counts as found.
			if (_activeInterfaces.TryGetKeyHandler(typeof(T), ref existingInterface) == true) {
				return true;
			} else {
				return false; // we don't have one
			}
		}

		/// <summary>
		/// Tests to see if we can create an interface from this object.
		/// </summary>
		/// <typeparam name="T">interface we are interested in supporting</typeparam>
		/// <returns>true if we can, false if we cannot</returns>
		protected virtual Boolean CanCreateInterface<T>()
		{
			// Asks the registered factory in test mode only, so no instance is created. With no
			// factory for T, TestResult stays false.
			CFactoryArgs args = new CFactoryArgs();

			args.Master = this;
			args.TestOnly = true;
			args.TestResult = false;
			args.Type = typeof(T);
			
			_interfaceImplementations.Invoke(typeof(T), args);

			return args.TestResult;
		}

		/// <summary>
		/// If the interface is supported, returns an instance of the object that was created. Please be 
		/// sure of supportability before calling.
		/// </summary>
		/// <typeparam name="T">the interface we are looking for.</typeparam>
		/// <returns>The instance if the factory created one</returns>
		protected virtual T CreateInterface<T>()
		{
			CFactoryArgs args = new CFactoryArgs();

			args.Master = this;
			args.TestOnly = false;
			args.TestResult = false;
			args.Type = typeof(T);

			// When no factory is registered for T, Instance stays null.
			_interfaceImplementations.Invoke(typeof(T), args);

			// Throws InvalidCastException if the factory returned an object that does not
			// implement T.
			T implementation = (T)args.Instance;
			if (implementation != null) {
				// The created interface must implement IWeakListener, or this cast throws. It is
				// held weakly, so it is rediscovered only while the caller keeps it alive.
				_activeInterfaces.SetKeyHandler(typeof(T), (WeakListenerByKeyInvoker<Type, CObjectChangedArgs>.IWeakListener)implementation);
			}

			return implementation;
		}

		protected NGID _id;
		protected ngObject _pNGObject;
		protected UInt32 _docVersion;
		protected Int64 _docInstanceId;
		WeakListenerByKeyInvoker<Type, CObjectChangedArgs> _activeInterfaces;
		IDocumentInstance _document;
		EventHandler<RTObjectWrapperEventArgs> _handler;
	}
}
