/*
 * Library state and actions shared with other parts: preview record IDs, group expansion,
 * selection flags and refresh calls.
 */
using System.Collections.Generic;

namespace SmartMovie
{
	public interface ILibraryFunctions
	{
		List<uint> PreviewRecordIDList { get; }

		int GroupsExpandState { get; set; }

		bool IsRetainSelectState { get; set; }

		bool IsSelectedButtonState { get; }

		bool RefreshSelectStateWithFaceID { get; set; }

		void RefreshSelectedCountStringAndLibPreviewItem();

		void TryRefreshDbItems();

		void SetCheckBoxVis( uint recordID );
	}
}
