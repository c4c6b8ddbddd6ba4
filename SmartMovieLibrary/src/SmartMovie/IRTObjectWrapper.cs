/*
 * Defines wrappers over native objects: checking whether an object is assignable, binding it, and
 * receiving its changes with extra custom change data.
 */
namespace SmartMovie
{
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using global::vfcore;

	public interface IRTObjectWrapper
	{
		unsafe void ObjectChanged(NativeObject* pObj, global::eObjectChangeType ctype, List<object> customChangeInfos);

		/// <summary>
		/// MarshalAs U1 sends the bool result to native code as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe bool IsAssignable(NativeObject* pObj);

		unsafe void SetObject(NativeObject* pObj);
	}
}
