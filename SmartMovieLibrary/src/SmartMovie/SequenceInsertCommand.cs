using System;
using System.Collections.Generic;


using SmartMovie;
namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceInsertCommand.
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
				return "Sequence Insert Command";
			}
		}
		public override string Name
		{
			get
			{
				return "Sequence Insert Command";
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

		public virtual MTime Position
		{
			set
			{
				_position = value;
			}
		}

		public virtual uint TrackIndex
		{
			set
			{
				_trackIndex = value;
			}
		}

		/// <summary>
		/// Queues one record to insert; false for none.
		/// </summary>
		public virtual bool AddInsertInfo(RecordInsertInfo info)
		{
			if (info == null)
			{
				return false;
			}
			_insertInfos.Add(info);
			return true;
		}

		/// <summary>
		/// Puts a clip of each record at the position, noting the aspect it was inserted for. A
		/// record the asset database knows gives the clip its file, its kind and, for video and
		/// music, the length of its media; a still or an unknown record has no limit.
		/// </summary>
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			EngineSequence sequence = iSequence->Object;
			IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
			List<EngineClip> clips = new List<EngineClip>();
			foreach (RecordInsertInfo info in _insertInfos)
			{
				DbFileRecord record = query == null ? null : query.GetDbObject(info.RecordGuid) as DbFileRecord;
				uint assetType = record == null ? DbAssetManager.InValid : record.AssetType;
				eSourceCategory categories = assetType == DbAssetManager.PictureAsset ? eSourceCategory.SourceCategory_Video
					: assetType == DbAssetManager.MusicAsset ? eSourceCategory.SourceCategory_Audio : eSourceCategory.SourceCategory_Video | eSourceCategory.SourceCategory_Audio;
				double mediaLength = assetType == DbAssetManager.VideoAsset || assetType == DbAssetManager.MusicAsset ? (double)record.Duration : double.PositiveInfinity;
				EngineClip clip = new EngineClip(sequence, info.RecordGuid, record == null ? null : record.FullPath, categories, mediaLength, info.MarkIn.IsAssigned ? (double)info.MarkIn : 0.0, info.Duration);
				clip.Metadata["Aspect"] = _aspect.ToString();
				clips.Add(clip);
			}
			return sequence.Insert(_trackIndex, _insertNewTrack, _newTrackName, _position, clips);
		}
		/// <summary>
		/// Ready only once at least one insert payload has been added; an empty list leaves the
		/// command not ready to run.
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				return _insertInfos.Count != 0;
			}
		}
	}
}
