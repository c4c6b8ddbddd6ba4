/*
 * Moves the clips already selected in the sequence to a track and position, passing both to
 * MoveSelected and returning its result. It depends on a selection made earlier, for example by
 * the clip select command.
 */
using System;
using SmartMovie;
namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceMoveSelectedCommand.
	/// </summary>
	[Serializable]
	class SequenceMoveSelectedCommand : BaseSequenceCommand, ISequenceMoveSelectedCommand
	{
		
		protected uint _trackIndex;
		/// <summary>
		/// Readiness never checks this, so an unset position reaches MoveSelected as the default
		/// MTime.
		/// </summary>
		protected MTime _position;

		public SequenceMoveSelectedCommand ()
		{
		}
		public override string Description
		{
			get
			{
				return "SequenceMoveSelectedCommand";
			}
		}
		public override string Name
		{
			get
			{
				return "SequenceMoveSelectedCommand";
			}
		}
		
		public virtual uint TrackIndex
		{
			set
			{
				_trackIndex = value;
			}
		}

		public virtual MTime Position
		{
			set
			{
				_position = value;
			}
		}

		/// <summary>
		/// Refuses when nothing is selected.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			return iSequence->Object.MoveSelected(_trackIndex, _position);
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
