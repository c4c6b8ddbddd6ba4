using SmartMovieAPI;
using System;

namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceModifyMovieSettingsCommand.
	/// </summary>
	[Serializable]
	class SequenceModifyMovieSettingsCommand : BaseSequenceCommand, ISequenceModifyMovieSettings
	{
		/// <summary>
		/// The settings object must be serializable for this command to serialize.
		/// </summary>
		protected IModeSetting _modeSettings;

		public SequenceModifyMovieSettingsCommand ()
		{
		}
		public override string Description
		{
			get
			{
				string str = "SequenceModifyMovieSettingsCommand"; return str;
			}
		}
		public override string Name
		{
			get
			{
				string str = "SequenceModifyMovieSettingsCommand";
				return str;
			}
		}
		
		/// <summary>
		/// Always reports ready, even if no settings object was ever given.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				bool flag=true;
				return flag;
			}
		}
		/// <summary>
		/// Write-only; it stores the reference as given, without copying.
		/// </summary>
		public virtual IModeSetting ModeSettings
		{
			set
			{
				_modeSettings = value;
			}
		}
	}
}
