using System;
using PelriTro;

namespace SmartMovie
{
	/// <summary>
	/// A snapshot that forwards everything to a master snapshot and receives its change
	/// notifications as a weak listener.
	/// </summary>
	public abstract class CProxyObjectSnapshot : CObjectSnapshot, WeakListenerByKeyInvoker<Type, CObjectChangedArgs>.IWeakListener
	{
		protected CObjectSnapshot _masterSnapshot;

		private CProxyObjectSnapshot()
		{
		}

		public CProxyObjectSnapshot(CObjectSnapshot master)
		{
			try {
				// No null check is made here, so a null master fails only on first use.
				_masterSnapshot = master;
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Calls the same function on the master result.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T As<T>()
		{
			// Forwards As and Is to the master, so a proxy reports the interfaces of its master,
			// not its own.
			return _masterSnapshot.As<T>();
		}

		/// <summary>
		/// Calls the same function on the master result.
		/// </summary>
		public override Boolean Is<T>()
		{
			return _masterSnapshot.Is<T>();
		}

		/// <summary>
		/// Will return true if the base object is versioned.
		/// </summary>
		public override Boolean IsVersioned
		{
			get
			{
				return _masterSnapshot.IsVersioned;
			}
		}

		/// <summary>
		/// Returns the ID of the master object in the result from the IDC object. Use IsVersioned to understand if the
		/// result is versioned or not. Version will tell you more about the result
		/// than Master will.
		/// </summary>
		public override ID ObjectId
		{
			get
			{
				return _masterSnapshot.ObjectId;
			}
		}

		/// <summary>
		/// The version number of the master object. Compare to the result of Version if you
		/// are looking at a master object version of this result.
		/// </summary>
		public override ChangeCount ObjectVersion
		{
			get
			{
				return _masterSnapshot.ObjectVersion;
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
				return _masterSnapshot.DocumentVersion;
			}
		}

		/// <summary>
		/// This is the unique ID of the document.
		/// </summary>
		public override UInt32 DocumentInstanceId
		{
			get
			{
				return _masterSnapshot.DocumentInstanceId;
			}
		}

		/// <summary>
		/// Returns the thread ID of the thread that this object is currently bound to. A thread ID
		/// of zero means that this object is not bound.
		/// </summary>
		public override Int32 OwningThreadId
		{
			get
			{
				return _masterSnapshot.OwningThreadId;
			}
		}

		/// <summary>
		/// Have we been destroyed?
		/// </summary>
		public override Boolean Valid
		{
			get
			{
				// Validity follows the master, not this proxy's own disposable state.
				return _masterSnapshot.Valid;
			}
		}
		/// <summary>
		/// Name of the object
		/// </summary>
		public override String Name
		{
			get
			{
				return _masterSnapshot.Name;
			}
		}

		/// <summary>
		/// Unique Name of the object
		/// </summary>
		public override String UniqueName
		{
			get
			{
				return _masterSnapshot.UniqueName;
			}
		}

		/// <summary>
		/// If the active document has a named tag of tagName on it, then the value associated with that
		/// tag will be returned from this function. If the tag is not found, an empty string is returned.
		/// </summary>
		/// <param name="tagName">tagName to query</param>
		/// <returns></returns>
		public override String GetMetadata(String tagName)
		{
			return _masterSnapshot.GetMetadata(tagName);
		}

		/// <summary>
		/// If we are coming from a client, then we should be related directly to
		/// a IDC document. Take that pointer from here.
		/// </summary>
		public override IDocumentInstance GetDocument()
		{
			return _masterSnapshot.GetDocument();
		}

		/// <summary>
		/// Gets the master object for the result we have here. Very slow. The 
		/// current state of the master object. We will return null if we are
		/// running in headless mode!!! Note this function will not be called first off from
		/// a thread other than the main thread.
		/// </summary>
		/// <returns></returns>
		public override ngObject MasterObject()
		{
			return _masterSnapshot.MasterObject();
		}

		/// <summary>
		/// This function allows us to handle the casting from an IDC result to a more derived interface.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected override object OnCustomCast(Type type)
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
		/// Checks to make sure that this instance is still valid. 
		/// Instances get invalidated to make sure that the memory backing
		/// this instance is not accessed beyond the life of the backing.
		/// </summary>
		/// <returns>True if we are still valid. False if this is not valid and can no longer be used</returns>
		protected override Boolean CheckState()
		{
			return base.CheckState();
		}

		public override ObjectType ObjectType
		{
			get
			{
				return _masterSnapshot.ObjectType;
			}
		}

		/// <summary>
		/// The master object changed or was deleted.
		/// </summary>
		public void OnWeakNotification(CObjectChangedArgs args)
		{
			if (args.ObjectChangeType == eObjectChangeType.ObjectChange_Deleted) {
				OnNGObjectDeleted();
			} else {
				OnNGObjectChanged();
			}
		}

		protected virtual NGID _ObjectId
		{
			get
			{
				// Throws InvalidCastException if the master's ID is not an NGID.
				return (NGID)_masterSnapshot.ObjectId;
			}
		}
	}
}
