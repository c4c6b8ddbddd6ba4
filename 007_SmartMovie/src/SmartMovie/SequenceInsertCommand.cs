using System;
using System.Collections.Generic;


using SmartMovieAPI;
namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequeneceInsertCommand.
	/// </summary>
	[Serializable]
	class SequenceInsertCommand : BaseSequenceCommand, ISequenceInsertCommand
	{
		/// <summary>
		/// Insert payloads are held as plain objects, so every element must itself be serializable
		/// for the command to serialize.
		/// </summary>
		protected List<object> _insertInfos;
		
		
		protected MTime _position;
		protected bool _insertNewTrack;
		protected uint _trackIndex;
		protected string _newTrackName;
		protected AspectType _aspect;
		

		public SequenceInsertCommand ()
		{
			_insertInfos = new List<object>();
		}

		
		
		public override string Description
		{
			get
			{
				string str = "Sequence Insert Command"; return str;
			}
		}
		public override string Name
		{
			get
			{
				string str = "Sequence Insert Command";
				return str;
			}
		}
		/// <summary>
		/// Write-only settings; they are read back only through the protected fields.
		/// </summary>
		public virtual bool InsertNewTrack
		{
			set
			{
				_insertNewTrack = value;
			}
		}
		
		public virtual string NewTrackName
		{
			set
			{	
				_newTrackName = value;
			}
		}
		public virtual AspectType Aspect
		{
			set
			{
				_aspect = value;
			}
		}
		/// <summary>
		/// Ready only once at least one insert payload has been added; an empty list leaves the
		/// command not ready to run.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				bool flag =_insertInfos.Count != 0 ;
				return flag;
			}
		}
	}
}
