/*
 * Defines a document instance that exposes its ids and version, returns object snapshots by ID,
 * and can be invalidated.
 */
namespace SmartMovie
{
	public interface IDocumentInstance
	{
		uint DocumentId
		{
			get;
		}

		uint InstanceId
		{
			get;
		}

		uint DocumentVersion
		{
			get;
		}

		IObjectSnapshot GetObject(ID objectId);

		void Invalidate();
	}
}
