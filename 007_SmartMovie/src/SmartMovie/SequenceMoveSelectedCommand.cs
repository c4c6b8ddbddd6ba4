using System;
using SmartMovieAPI;
namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceMoveSelectedCommand.
	/// </summary>
	[Serializable]
	class SequenceMoveSelectedCommand : BaseSequenceCommand, ISequenceMoveSelectedCommand
	{
		
		/// <summary>
		/// Neither field has a setter here, so both keep their defaults unless set from within the
		/// class hierarchy.
		/// </summary>
		protected uint _trackIndex;
		protected MTime _position;

		public SequenceMoveSelectedCommand ()
		{
		}
		public override string Description
		{
			get
			{
				string str = "SequenceMoveSelectedCommand"; return str;
			}
		}
		public override string Name
		{
			get
			{
				string str = "SequenceMoveSelectedCommand";
				return str;
			}
		}
		
		/// <summary>
		/// Always reports ready, whatever the track and position hold.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				bool flag = true; return flag;
			}
		}
	}
}
