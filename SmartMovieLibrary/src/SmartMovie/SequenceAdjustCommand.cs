/*
 * Holds the parameters of one trim edit, set through write-only properties, and hands them to the
 * sequence's Trim when the edit runs, returning Trim's result. The command counts as ready only
 * once a shift has been assigned.
 */
using System;



using SmartMovie;

namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceAdjustCommand.
	/// </summary>
	[Serializable]
	class SequenceAdjustCommand : BaseSequenceCommand, ISequenceAdjustCommand
	{
		
		protected uint _trackIndex;
		protected uint _clipIndex;
		
		
		protected MTime _shift;
		protected bool _isClipIn;

		public SequenceAdjustCommand ()
		{
		}

		
		
		public override string Description
		{
			get
			{
				return "Sequence Adjust Command";
			}
		}

		public override string Name
		{
			get
			{
				return "Sequence Adjust Command";
			}
		}

		public virtual uint TrackIndex
		{
			set
			{
				 _trackIndex = value;
			}
		}
		
		public virtual uint ClipIndex
		{
			set
			{	
				_clipIndex = value;
			}
		}
		
		public virtual MTime Shift
		{
			set
			{
				_shift = value;
			}
		}
		
		public virtual bool IsClipIn
		{
			set
			{
				_isClipIn = value;
			}
		}

		/// <summary>
		/// Track index, clip index and edge flag fall back to zero and false when never set, so the
		/// shift is the only value the command must receive.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			return iSequence->Object.Trim(_trackIndex, _clipIndex, _shift, _isClipIn);
		}
	

		public override bool IsInitialized
		{
			get
			{
				return _shift.IsAssigned;
			}
		}
	}
}
