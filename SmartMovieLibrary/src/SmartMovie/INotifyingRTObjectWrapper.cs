/*
 * Extends the object-wrapper contract with a Changed event that carries wrapper event arguments.
 */
namespace SmartMovie
{
	public interface INotifyingRTObjectWrapper : IRTObjectWrapper
	{
		ExplicitWeakEvent<RTObjectWrapperEventArgs> Changed
		{
			get;
		}
	}
}
