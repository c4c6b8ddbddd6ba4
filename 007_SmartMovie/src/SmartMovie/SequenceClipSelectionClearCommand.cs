using System;


using SmartMovieAPI;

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
				string str = "SequenceClipSelectCommand";
				return str;
			}
		}


		public override string Name
		{
			get
			{
				string str = "SequenceClipSelectCommand";
				return str;
			}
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
