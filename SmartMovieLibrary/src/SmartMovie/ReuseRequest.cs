/*
 * Pairs the clip index a control should show with the clip index whose earlier control
 * GenericPanel should try to take over first.
 */
using System;
using System.Windows;

namespace SmartMovie
{
	public class ReuseRequest : IReuseRequest
	{
		public uint ClipIndex { get; protected set; }

		public uint SearchClipIndex { get; protected set; }

		public ReuseRequest(uint clipIndex, uint searchClipIndex)
		{
			ClipIndex = clipIndex;
			SearchClipIndex = searchClipIndex;
		}

		public override string ToString()
		{
			return string.Format("Index: {0}, SearchIndex: {1}", ClipIndex, SearchClipIndex);
		}
	}
}
