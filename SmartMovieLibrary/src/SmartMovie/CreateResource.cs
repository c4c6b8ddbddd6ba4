/*
 * Groups a file record with mark-in, mark-out and speed values into one plain value type.
 */
namespace SmartMovie
{
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Security;

	internal struct CreateResource
	{
		public DbFileRecord Record;

		public double MarkIn;

		public double MarkOut;

		public double Speed;
	}
}
