/*
 * Declares a contract for objects that carry a settable unsigned 64-bit index.
 */
using System;

public interface IDisposableInstance
{
	ulong Index
	{
		get;
		set;
	}
}
