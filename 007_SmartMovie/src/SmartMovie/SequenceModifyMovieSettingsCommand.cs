using SmartMovie;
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
		/// Gives the sequence the settings' aspect and keeps every setting as its metadata, under
		/// the setting's name; refuses without settings.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			if (_modeSettings == null)
			{
				return false;
			}
			iSequence->Object.SetAspect(_modeSettings.AspectType);
			foreach (System.Reflection.PropertyInfo setting in typeof(IModeSetting).GetProperties())
			{
				iSequence->Object.Metadata[setting.Name] = System.Convert.ToString(setting.GetValue(_modeSettings, null));
			}
			return true;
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
