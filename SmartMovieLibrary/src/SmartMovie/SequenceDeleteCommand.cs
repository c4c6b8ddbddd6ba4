/*
 * Carries a track index and a list of clip indexes and passes both to the sequence's Delete, whose
 * result becomes the command's. Readiness does not depend on those values, so an unset command
 * still runs, on track zero with an empty list.
 */
using System;
using System.Collections.Generic;



using SmartMovie;

namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceDeleteCommand.
	/// </summary>
	[Serializable]
	class SequenceDeleteCommand : BaseSequenceCommand, ISequenceDeleteCommand
	{
		protected uint _trackIndex;
		protected List<uint> _clipIndexs;

		
		public SequenceDeleteCommand ()
		{
			// Starting with an empty list means Delete gets null only if ClipIndexs is set to
			// null.
			_clipIndexs = new List<uint>();
		}
		
		
		public override string Description
		{
			get
			{
				return "SequenceDeleteCommand";
			}
		}


		public override string Name
		{
			get
			{
				return "SequenceDeleteCommand";
			}
		}

		public virtual uint TrackIndex
		{
			set
			{
				 _trackIndex = value;
			}
		}



		public virtual List<uint> ClipIndexs
		{
			set
			{
				// The caller's list is stored, not copied, so later changes to it show up when the
				// command runs.
				_clipIndexs = value;
			}
		}
		/// <summary>
		/// Refuses an empty list or an index past the track's clips.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			return iSequence->Object.Delete(_trackIndex, _clipIndexs);
		}

		public override bool IsInitialized
		{
			get
			{
				return true;
			}
		}
	}
}
