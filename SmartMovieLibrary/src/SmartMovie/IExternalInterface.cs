/*
 * Defines a contract with a settable 64-bit index and an invalidation call.
 */
namespace SmartMovie
{
	using System;

	public interface IExternalInterface
	{
		ulong Index
		{
			get;
			set;
		}

		void Invalidate();
	}
}
