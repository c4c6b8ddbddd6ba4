/*
 * Holds one change record: a root object handle, a version number and a reason code.
 */
namespace SmartMovie
{
	using System;

	public struct DocumentChangeEntry
	{
		public NgObjectHandle RootObject;

		public uint Version;

		public uint Reason;
	}
}
