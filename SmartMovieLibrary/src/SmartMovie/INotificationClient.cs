/*
 * Receives a document's change notifications, each with a version, a change type and the list of
 * changed objects.
 */
namespace SmartMovie
{
	using System.Collections.Generic;

	public interface INotificationClient
	{
		uint DocumentId
		{
			get;
		}

		void NotifyChanged(uint version, DocumentChangeType type, List<ObjectChangedInfo> changeList);
	}
}
