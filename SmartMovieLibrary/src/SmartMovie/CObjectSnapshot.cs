using System;
using PelriTro;

namespace SmartMovie
{
	/// <summary>
	/// This class is being used by the built-in factories to create builtin result objects.
	/// By using a class the whole creation of a builtin object snapshot is easier. Added easiness
	/// may be added in the future.
	/// </summary>
	public class CFactoryArgs
	{
		/// <summary>
		/// What class/interface is being requested in the factory?
		/// </summary>
		public Type Type;

		/// <summary>
		/// The master result object that is input. This may be
		/// queried on metadata or other aspects.
		/// </summary>
		public CObjectSnapshot Master;

		/// <summary>
		/// The factories should not do a whole lot with this boolean, but
		/// it is here for convenience. if TestOnly is true, the factory should ignore
		/// Instance and just set a boolean in TestResult.
		/// </summary>
		public Boolean TestOnly;

		/// <summary>
		/// the factory should set this variable if it can create a valid object of the type
		/// required in the output of Instance.
		/// </summary>
		public Boolean TestResult;

		/// <summary>
		/// If the factory can create an interface for the type that is 
		/// requested, then create an object and place it in this output variable. If
		/// the test variable is true then you should not bother creating a new object.
		/// </summary>
		public IObjectSnapshot Instance;
	}

	/// <summary>
	/// This class represents a version of a topology object
	/// </summary>
	public abstract class CObjectSnapshot : CExternalInterface, IObjectSnapshot
	{
		/// <summary>
		/// Returns this object as the requested interface.
		/// </summary>
		public abstract T As<T>();

		/// <summary>
		/// This is the primary way to check to see if an object supports a particular
		/// interface. If it is not viable to simply use the is keyword in C#/.net then
		/// this function will search the first item in the interface dictionary is a candidate
		/// and check the delegate for creating that interface.
		/// </summary>
		public abstract Boolean Is<T>();

		/// <summary>
		/// This is the secondary way to check to see if an object is valid. It returns true only
		/// if this snapshot represents a version of the master object. Most objects that are at 
		/// the start of a flow will have IsVersioned of false, but will be able to return 
		/// something for the Master member.
		/// 
		/// Note that if IsVersioned is false that the ObjectId will be an invalid ID 
		/// </summary>
		public abstract Boolean IsVersioned { get; }

		/// <summary>
		/// Returns the ID of the master object.
		/// Use IsVersioned to understand if the
		/// object is versioned or not. Version
		/// may tell you more about the master object
		/// than the id will.
		/// </summary>
		public abstract ID ObjectId { get; }

		/// <summary>
		/// The version number of the master object. Compare to the result of Version if you
		/// are looking at a master object version of this object.
		/// </summary>
		public abstract ChangeCount ObjectVersion { get; }

		/// <summary>
		/// This value is used to track when this snapshot was captured. The version value may always be zero, but this
		/// number will always uniquely identify the version of the object.
		/// </summary>
		public abstract UInt32 DocumentVersion { get; }

		/// <summary>
		/// This is the unique ID of the document.
		/// </summary>
		public abstract UInt32 DocumentInstanceId { get; }

		/// <summary>
		/// Returns the thread ID of the thread that this object is currently bound to. A thread ID
		/// of zero means that this object is not bound.
		/// </summary>
		public abstract int OwningThreadId { get; }

		/// <summary>
		/// Have we been destroyed?
		/// </summary>
		public abstract override Boolean Valid { get; }

		/// <summary>
		/// Name of the object
		/// </summary>
		public abstract String Name { get; }

		/// <summary>
		/// Unique Name of the object
		/// </summary>
		public abstract String UniqueName { get; }

		/// <summary>
		/// This string represents the full object type or classname of this object. Usually this
		/// string specifies the interface name supported by this class.
		/// </summary>
		public abstract ObjectType ObjectType { get; }

		/// <summary>
		/// If the active document has a named tag of tagName on it, then the value associated with that
		/// tag will be returned from this function. If the tag is not found, an empty string is returned.
		/// </summary>
		public abstract String GetMetadata(String tagName);

		/// <summary>
		/// If we are coming from a client, then we should be related directly to
		/// a IDC document. Take that pointer from here.
		/// </summary>
		public abstract IDocumentInstance GetDocument();

		/// <summary>
		/// Gets the master object for the snapshot we have here. Very slow. The 
		/// current state of the master object. We will return null if we are
		/// running in headless mode!!! Note this function will not be called first off from
		/// a thread other than the main thread.
		/// </summary>
		/// <returns></returns>
		public abstract ngObject MasterObject();

		/// <summary>
		/// This function allows us to handle the casting from an IDC result to a more derived interface.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected abstract Object OnCustomCast(Type type);

		/// <summary>
		/// This function lets us know if we can cast to an interface for this result object
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected abstract Boolean OnTryCustomCast(Type type);

		/// <summary>
		/// This function fires when the object we are referring to has changed. Only called on master
		/// objects that are changing. Not called on deep copies.
		/// </summary>
		protected abstract void OnNGObjectChanged();

		/// <summary>
		/// This function fires when the object we are referring to is deleted from the change queue. Not called on deep copies.
		/// </summary>
		protected abstract void OnNGObjectDeleted();

		/// <summary>
		/// Validity as reported by the external interface this snapshot derives from.
		/// </summary>
		protected Boolean ExternalInterfaceValid
		{
			// The base validity is exposed separately so overrides of Valid can still reach it.
			get
			{
				return base.Valid;
			}
		}

		/// <summary>
		/// Register the implementation of an interface that we have as part of our object system.
		/// </summary>
		/// <param name="factoryDelegate"></param>
		public static void RegisterIObjectSnapshotImplementation<TInterfaceType>(DelegateByKeyInvoker<Type, CFactoryArgs>.TypedArgsDelegate factoryDelegate)
		{
			_interfaceImplementations.SetKeyHandler(typeof(TInterfaceType), factoryDelegate);
		}

		/// <summary>
		/// Shared by all snapshots in the process, so a registration affects every snapshot type.
		/// </summary>
		protected static DelegateByKeyInvoker<Type, CFactoryArgs> _interfaceImplementations = new DelegateByKeyInvoker<Type, CFactoryArgs>();
	}
}
