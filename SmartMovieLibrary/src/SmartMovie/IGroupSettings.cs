/*
 * Read-only folder, grouping, sort key and sort direction for one view.
 */
using System;

namespace SmartMovie
{
	public interface IGroupSettings
	{
		UInt32			FolderID   { get; }
		GroupByEnum		GroupType  { get; }
		SortByEnum		SortType   { get; }
		SortDirection	SortDirection { get; }
	}
}
