using System;
using System.IO;
using System.Security.Cryptography;

namespace SmartMovie
{
	/// <summary>
	/// One stream of an external media: its category, length and file. The checksums are MD5
	/// digests of the file (the quick one of its first 64 KiB), empty when there is no file.
	/// </summary>
	internal class CMediaObject : IMediaObject
	{
		private readonly SourceCategories _category;
		private readonly string _targetPath;
		private readonly MTime _duration;

		public CMediaObject(SourceCategories category, string targetPath, MTime duration)
		{
			_category = category;
			_targetPath = targetPath;
			_duration = duration;
		}

		public SourceCategories Category { get { return _category; } }
		public string CodecName { get { return string.Empty; } }
		public Guid Crc { get { return Checksum(null); } }
		public MTime Duration { get { return _duration; } }
		public Guid QuickCrc { get { return Checksum(64 * 1024); } }
		public uint Stream { get { return 0; } }
		public uint Streams { get { return 1; } }
		public string TargetPath { get { return _targetPath; } }

		/// <summary>
		/// True when another process holds the file open for writing; no dialog at this level.
		/// </summary>
		public bool IsLocked(bool showDialog)
		{
			try {
				using (File.Exists(_targetPath) ? new FileStream(_targetPath, FileMode.Open, FileAccess.Read, FileShare.Read) : null) {
					return false;
				}
			} catch (IOException) {
				return true;
			}
		}

		/// <summary>
		/// Only media with a length in time can be split.
		/// </summary>
		public bool QuerySplit(MediaSplitType splitType)
		{
			return splitType != MediaSplitType.None && _duration.IsAssigned && !double.IsInfinity(_duration);
		}

		public T As<T>()
		{
			return this is T ? (T)(object)this : default(T);
		}

		public bool Is<T>()
		{
			return this is T;
		}

		/// <summary>
		/// Over the first head bytes, or the whole file when head is null.
		/// </summary>
		private Guid Checksum(int? head)
		{
			if (!File.Exists(_targetPath)) {
				return Guid.Empty;
			}
			using (FileStream file = File.OpenRead(_targetPath))
			using (MD5 md5 = MD5.Create()) {
				if (head == null) {
					return new Guid(md5.ComputeHash(file));
				}
				byte[] buffer = new byte[Math.Min(head.Value, file.Length)];
				file.Read(buffer, 0, buffer.Length);
				return new Guid(md5.ComputeHash(buffer));
			}
		}
	}
}
