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
				string str = "SequenceClipSelectionClearCommand";
				return str;
			}
		}


		public override string Name
		{
			get
			{
				string str = "SequenceClipSelectionClearCommand";
				return str;
			}
		}

		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			iSequence->Object.ClearSelection();
			return true;
		}
		
	
		/// <summary>
		/// Always reports ready, since there is nothing to configure.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				bool flag=true;
				return flag;
			}
		}
	}
}
