/*
 * Clears the clip selection of the sequence; it takes no parameters, so it is ready as soon as it
 * is built.
 */
using System;


using SmartMovie;

namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceClipSelectionClearCommand.
	/// </summary>
	[Serializable]
	class SequenceClipSelectionClearCommand : BaseSequenceCommand, ISequenceClipSelectionClearCommand
	{
		public SequenceClipSelectionClearCommand ()
		{
		}

		
		
		public override string Description
		{
			get
			{
				return "SequenceClipSelectionClearCommand";
			}
		}


		public override string Name
		{
			get
			{
				return "SequenceClipSelectionClearCommand";
			}
		}

		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			iSequence->Object.ClearSelection();
			// The outcome of ClearSelection is not checked, so the command reports success
			// whenever that call returns.
			return true;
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
