/*
 * Pairs a document handle with a temporary flag and its notification manager.
 */
namespace SmartMovie
{
	internal struct DocumentEntry
	{
		public DocumentHandle _document;

		public bool _isTemp;

		public NotificationManager _notificationManager;
	}
}
