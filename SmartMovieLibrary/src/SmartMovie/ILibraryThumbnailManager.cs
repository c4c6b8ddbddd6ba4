namespace SmartMovie
{
	/// <summary>
	/// LibraryControl 상에 관한 TaskItem에서의 접근을 위해 분리한 서브루틴.
	/// </summary>
	public interface ILibraryThumbnailManager : IPublicInterface
	{
		/// <summary>
		/// LibraryItemControl을 추가
		/// </summary>
		void AddRender( LibraryItemControl item );

		/// <summary>
		/// LibraryItemControl을 제거
		/// </summary>
		void RemoveRender( LibraryItemControl item );
	}
}
