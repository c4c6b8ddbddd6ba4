using System;
using System.Collections.Generic;


using SmartMovie;

namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceClipSelectCommand.
	/// </summary>
	[Serializable]
	class SequenceClipSelectCommand : BaseSequenceCommand, ISequenceClipSelectCommand
	{
		
		protected uint _trackIndex;
		protected List<uint> _clipIndexs;

		public SequenceClipSelectCommand ()
		{
			_clipIndexs = new List<uint>();
		}

		
		
		public override string Description
		{
			get
			{
				return "SequenceClipSelectCommand";
			}
		}


		public override string Name
		{
			get
			{
				return "SequenceClipSelectCommand";
			}
		}

		/// <summary>
		/// Write-only; it defaults to zero, the first track, if never set.
		/// </summary>
		public virtual uint TrackIndex
		{
			set
			{
				_trackIndex = value;
			}
		}



		/// <summary>
		/// Replaces the list instead of copying into it, so the caller's list object becomes the
		/// command's.
		/// </summary>
		public virtual List<uint> ClipIndexs
		{
			set
			{
				_clipIndexs = value;
			}
		}

		/// <summary>
		/// Selects exactly the listed clips of the track, so an empty list clears the selection.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			return iSequence->Object.Select(_trackIndex, _clipIndexs);
		}

		/// <summary>
		/// Always reports ready; an empty index list still passes.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				return true;
			}
		}
	}
}
