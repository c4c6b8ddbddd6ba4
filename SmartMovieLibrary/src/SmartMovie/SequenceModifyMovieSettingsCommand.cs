using SmartMovie;
using System;
using System.Collections.Generic;
using PelriTro;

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
		protected Dictionary<int, List<DbFileRecord>> _records;
		/// <summary>
		/// The clips chosen from the records, kept from the trial run for the real one.
		/// </summary>
		protected List<CreateResource> _clips;

		public SequenceModifyMovieSettingsCommand ()
		{
		}
		public override string Description
		{
			get
			{
				return "SequenceModifyMovieSettingsCommand";
			}
		}
		public override string Name
		{
			get
			{
				return "SequenceModifyMovieSettingsCommand";
			}
		}
		
		/// <summary>
		/// Always reports ready, even if no settings object was ever given.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Makes the movie again from the records, when there are any: the background tracks go,
		/// the other tracks are emptied and the chosen clips go on the first, in order; with the
		/// background music on, its record goes on a new background track, cut to the movie's
		/// length. Then gives the sequence the settings' aspect and keeps every setting as its
		/// metadata, under the setting's name, where the renderer reads its own; refuses without
		/// settings.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			if (_modeSettings == null)
			{
				return false;
			}
			EngineSequence sequence = iSequence->Object;
			if (_records != null)
			{
				_clips = _clips ?? DocumentManager.SmartMovieClips(_records, _modeSettings);
				sequence.Tracks.RemoveAll(track => track.TrackType == TrackType.TrackType_BG);
				sequence.Tracks.ForEach(track => track.Clips.Clear());
				SequenceInsertCommand insert = new SequenceInsertCommand { TrackIndex = 0, Position = 0, Aspect = _modeSettings.AspectType };
				_clips.ForEach(clip => insert.AddInsertInfo(new RecordInsertInfo(clip.Record.Guid, clip.MarkIn, (clip.MarkOut - clip.MarkIn) / clip.Speed)));
				if (_clips.Count > 0 && !insert.OnDoEditSequence(iSequence))
				{
					return false;
				}
				DbFileRecord music = _modeSettings.IsBGMusicEnable ? PublicInterface.Get<IAssetDbQuery>().GetDbObject(_modeSettings.BackgroundMusicID) as DbFileRecord : null;
				if (music != null && music.Duration.IsAssigned && sequence.GetDuration() > 0)
				{
					insert = new SequenceInsertCommand { InsertNewTrack = true, NewTrackName = "Music", Position = 0 };
					insert.AddInsertInfo(new RecordInsertInfo(music.Guid, 0, Math.Min((double)music.Duration, sequence.GetDuration())));
					if (insert.OnDoEditSequence(iSequence))
					{
						sequence.Tracks[sequence.Tracks.Count - 1].TrackType = TrackType.TrackType_BG;
					}
				}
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

		public virtual Dictionary<int, List<DbFileRecord>> Records
		{
			set
			{
				_records = value;
			}
		}
	}
}
