/*
 * Defines a callback that receives native pointers to an object path and an object, plus a change
 * type.
 */
namespace SmartMovie
{
	using System.Runtime.InteropServices;

	public interface IObjectChangedCallback
	{
		/// <summary>
		/// MarshalAs U1 sends the bool result to native code as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe bool ObjectChangedCallback(uint* plzObjPath, global::CPNGObject* cpObject, global::eObjectChangeType ctype);
	}
}
