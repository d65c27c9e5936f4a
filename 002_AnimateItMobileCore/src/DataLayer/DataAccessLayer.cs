/*
 * Keeps each project's data: ordered clips of frames, the three JPEG files behind each frame,
 * per-frame chroma-key and background settings, background images, imported audio files, and the
 * audio cues that tie those files to single frames or to the whole project. Methods do their work
 * inside _ioDispatcher.Invoke, and many call one another from inside that work. Methods that touch
 * the database open the project's SQLite connection through _storage.Open for that call alone and
 * dispose the handle before returning. Frame and clip positions are worked out by sorting and
 * counting, because the order values can have gaps. Two Rx subjects tell subscribers about frame
 * audio cue changes and aspect ratio changes.
 */
using AnimateItMobile.Core.Util;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;

namespace AnimateItMobile.Core.DataLayer
{
	public class DataAccessLayer : IDisposable
	{
		/// <summary>
		/// Gives each project its directory and its database connection handles; every method here
		/// reaches project data through it.
		/// </summary>
		private ProjectStorage _storage;
		/// <summary>
		/// Runs the body of each public call through Invoke; most methods here pass their whole
		/// body to it.
		/// </summary>
		private WorkerThread _ioDispatcher;

		public IObservable<Tuple<Guid, int>> FrameAudioCueChanged {
			get { return _frameAudioCueChanged; }
		}

		public IObservable<Unit> ProjectAspectChanged {
			get { return _projectAspectChanged; }
		}

		/// <summary>
		/// Emits (projectId, frameId) after a frame's audio cue is set, cleared, or removed by
		/// deleting its audio file.
		/// </summary>
		private Subject<Tuple<Guid, int>> _frameAudioCueChanged = new Subject<Tuple<Guid, int>>();
		/// <summary>
		/// Emits only from SetProjectAspectRatio, after the new ratio has been saved.
		/// </summary>
		private Subject<Unit> _projectAspectChanged = new Subject<Unit>();

		public DataAccessLayer(string projectsDir, bool androidNoMedia)
		{
			_storage = new ProjectStorage(projectsDir, androidNoMedia);
			_ioDispatcher = new WorkerThread();
		}

		#region IDisposable
		/// <summary>
		/// Disposes the storage before the worker, so no call should still be in flight when
		/// Dispose is called.
		/// </summary>
		public void Dispose()
		{
			_storage.Dispose();
			_ioDispatcher.Dispose();
		}
		#endregion IDisposable

		public IEnumerable<Guid> GetProjectIds()
		{
			return _ioDispatcher.Invoke(() => _storage.GetProjectIds());
		}

		public Stream GetProjectPosterImage(Guid projectId)
		{
			// Uses the poster of the first clip in clip_order, and returns null for a project with
			// no clips.
			return _ioDispatcher.Invoke(() => {
				var clipIds = GetClipIds(projectId);
				if (clipIds.Length == 0)
					return null;
				return GetClipPosterImage(projectId, clipIds.First());
			});
		}

		public Stream GetClipPosterImage(Guid projectId, int clipId) {
			return _ioDispatcher.Invoke(() => {
				// A clip with no frames has no poster, so null is returned instead of querying an
				// empty table.
				if (GetClipFrameCount(projectId, clipId) == 0)
					return null;
				int posterFrameId = -1;
				using (var db = _storage.Open(projectId)) {
					// Takes the frame with the lowest frame_order in the clip and returns that
					// frame's thumbnail.
					posterFrameId = db.Value.Table<Frame>().
						Where(x => x.clip_id == clipId).OrderBy(x => x.frame_order).
						Take(1).First()._id;
				}
				return GetFrameThumb(projectId, posterFrameId);
			});
		}

		public DisplayTransform GetFrameDisplayTransform(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var frame = db.Value.Get<Frame>(frameId);
					return (DisplayTransform)frame.display_transform;
				}
			});
		}

		public ChromaKeyConfig GetChromaConfig(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Stored channels are bytes from 0 to 255 and are scaled to 0..1 here, so a
					// stored red of 255 becomes 1.0 and 51 becomes 0.2.
					var frame = db.Value.Table<Frame>().Where(x => x._id == frameId).First();
					return new ChromaKeyConfig(
						frame.chromaKeyEnabled,
						new Color3f(
							frame.chromaKeyColorRed / 255.0f,
							frame.chromaKeyColorGreen / 255.0f,
							frame.chromaKeyColorBlue / 255.0f),
						frame.chromaKeyColorTolerance,
						frame.chromaKeyGreyTolerance);
				}
			});
		}

		public void SetChromaConfig(Guid projectId, int frameId, ChromaKeyConfig chromaConfig)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// The key colour is saved as three bytes, the inverse of the division by 255
					// in GetChromaConfig.
					var chromaRGB = chromaConfig.KeyColor.AsBytesRGB();
					var frame = db.Value.Get<Frame>(frameId);
					frame.chromaKeyEnabled = chromaConfig.Enabled;
					frame.chromaKeyColorRed = chromaRGB[0];
					frame.chromaKeyColorGreen = chromaRGB[1];
					frame.chromaKeyColorBlue = chromaRGB[2];
					frame.chromaKeyColorTolerance = chromaConfig.ColorTolerance;
					frame.chromaKeyGreyTolerance = chromaConfig.GreyTolerance;
					db.Value.Update(frame);
				}
			});
		}

		public int GetBackgroundImageId(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var frame = db.Value.Table<Frame>().Where(x => x._id == frameId).First();
					return frame.backgroundImage;
				}
			});
		}

		public void SetBackgroundImageId(Guid projectId, int frameId, int imageId)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var frame = db.Value.Get<Frame>(frameId);
					frame.backgroundImage = imageId;
					db.Value.Update(frame);
				}
			});
		}

		/// <summary>
		/// Shared by the raw, thumb and preview readers; pathExtractor chooses which stored
		/// relative path to open.
		/// </summary>
		private Stream GetFrameStream(Guid projectId, int frameId, Func<Frame,string> pathExtractor)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var frame = db.Value.Get<Frame>(frameId);
					var strPath = pathExtractor(frame);
					// Stored paths use backslashes, as CaptureFrame writes them, so
					// "frames\raw\12.jpg" becomes "frames/raw/12.jpg" before it is joined to the
					// project directory.
					strPath = strPath.Replace('\\', '/');
					var framePath = Path.Combine(_storage.GetProjectDir(projectId), strPath);
					// The stream outlives the disposed connection handle, and the caller owns it
					// and must dispose it.
					return new FileStream(framePath, FileMode.Open, FileAccess.Read);
				}
			});
		}

		public Stream GetFrameRaw(Guid projectId, int frameId) {
			return GetFrameStream(projectId, frameId, x => x.rawpath);
		}

		public Stream GetFrameThumb(Guid projectId, int frameId)
		{
			return GetFrameStream(projectId, frameId, x => x.thumbpath);
		}

		public Stream GetFramePreview(Guid projectId, int frameId)
		{
			return GetFrameStream(projectId, frameId, x => x.previewpath);
		}

		public Stream GetBackgroundStream(Guid projectId, int backgroundId, BackgroundImageScale scale)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Works like GetFrameStream, but reads a BackgroundImage row and picks its
					// path by scale.
					var bg = db.Value.Get<BackgroundImage>(backgroundId);
					var strPath = GetBackgroundPath(bg, scale);
					strPath = strPath.Replace('\\', '/');
					var backgroundPath = Path.Combine(_storage.GetProjectDir(projectId), strPath);
					return new FileStream(backgroundPath, FileMode.Open, FileAccess.Read);
				}
			});
		}

		public int[] GetBackgroundIds(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Rows are read into memory first, so the projection to ids runs in LINQ to
					// Objects.
					return db.Value.Table<BackgroundImage>().ToArray().Select(x => x._id).ToArray();				}
			});
		}

		private static string GetBackgroundPath(BackgroundImage img, BackgroundImageScale scale)
		{
			switch (scale) {
			case BackgroundImageScale.Raw:
				return img.rawpath;
			case BackgroundImageScale.Preview:
				return img.previewpath;
			case BackgroundImageScale.Thumb:
				return img.thumbpath;
			}
			// Reached only for a scale value outside the three handled cases.
			throw new InvalidOperationException("Invalid BackgroundImageScale value " + scale);
		}

		private ProjectInfo GetProjectInfo(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Every reader and writer of project settings takes the first ProjectInfo row,
					// so that row acts as the project's single settings record.
					return db.Value.Table<ProjectInfo>().First();
				}
			});
		}

		public ProjectDetails GetProjectDetails(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				var projDir = _storage.GetProjectDir(projectId);
				var name = GetProjectInfo(projectId).name;
				// The timestamp is the database file's last write time, so any saved change to the
				// project moves it forward.
				var timestamp = File.GetLastWriteTime(Path.Combine(projDir, DataConstants.DBFile));
				return new ProjectDetails(name, timestamp);
			});
		}

		public float GetProjectBaseFrameRate(Guid projectId)
		{
			return GetProjectInfo(projectId).base_frame_rate;
		}

		public SizeInt GetProjectAspectRatio(Guid projectId)
		{
			var row = GetProjectInfo(projectId);
			return new SizeInt(row.aspect_x, row.aspect_y);
		}

		public int[] GetClipIds(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					return db.Value.Table<Clip>().
						OrderBy(x => x.clip_order).ToArray().
						Select(x => x._id).ToArray();
				}
			});
		}

		public int GetClipFrameCount(Guid projectId, int clipId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					return db.Value.Table<Frame>().Where(x => x.clip_id == clipId).Count();
				}
			});
		}

		public TimeSpan GetClipDuration(Guid projectId, int clipId)
		{
			return _ioDispatcher.Invoke(() => {
				var frameRate = GetProjectBaseFrameRate(projectId);
				// Integer count divided by a float rate gives seconds, so 36 frames at 12 fps give
				// 3 s. A rate of 0 makes the result infinite or NaN, and TimeSpan.FromSeconds
				// throws on that.
				var seconds = GetClipFrameCount(projectId, clipId) / frameRate;
				return TimeSpan.FromSeconds(seconds);
			});
		}

		public TimeSpan GetClipStartTime(Guid projectId, int clipId)
		{
			// Adds up the durations of the clips ahead of this one in clip_order; with clips of 3
			// s and 2 s before it, the start is 5 s.
			return _ioDispatcher.Invoke(() => {
				var clipIds = GetClipIds(projectId);
				var startTime = TimeSpan.Zero;
				foreach (var id in clipIds) {
					if (id == clipId)
						return startTime;
					startTime += GetClipDuration(projectId, id);
				}
				// Raised when the id is not among the project's clips.
				throw new ArgumentException("Clip id " + clipId + " not found in project");
			});
		}

		public TimeSpan GetProjectDuration(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				// Sums every clip's duration; a project with no clips gives TimeSpan.Zero.
				return GetClipIds(projectId).
					Select(id => GetClipDuration(projectId, id)).
					Aggregate(TimeSpan.Zero, (acc, item) => acc + item);
			});
		}

		public int[] GetFrameIds(Guid projectId, int clipId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					return db.Value.Table<Frame>().Where(x => x.clip_id == clipId).
						OrderBy(x => x.frame_order).ToArray().
						Select(x => x._id).ToArray();
				}
			});
		}

		public Guid CreateProject()
		{
			return _ioDispatcher.Invoke(() => {
				return _storage.CreateProject();
			});
		}

		public void DeleteProject(Guid projectId)
		{
			_ioDispatcher.Invoke(() => {
				_storage.DeleteProject(projectId);
			});
		}

		public int CreateClip(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var nextStackPos = 0;
					// A new clip goes after the highest clip_order, or at 0 when the project has
					// none, so gaps left by deleted clips stay in place.
					if (db.Value.Table<Clip>().Any()) {
						nextStackPos = db.Value.Table<Clip>().Select(x => x.clip_order).Max() + 1;
					}
					var clip = new Clip();
					clip.clip_order = nextStackPos;
					db.Value.Insert(clip);
					// Returns the id that Insert left on the clip object.
					return clip._id;
				}
			});
		}

		public void SetProjectName(Guid projectId, string projectName)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var info = db.Value.Table<ProjectInfo>().First();
					info.name = projectName;
					db.Value.Update(info);
				}
			});
		}

		public void SetProjectBaseFrameRate(Guid projectId, float baseFrameRate)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var info = db.Value.Table<ProjectInfo>().First();
					info.base_frame_rate = baseFrameRate;
					db.Value.Update(info);
				}
			});
		}

		public void SetProjectAspectRatio(Guid projectId, SizeInt aspectRatio)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var info = db.Value.Table<ProjectInfo>().First();
					info.aspect_x = aspectRatio.Width;
					info.aspect_y = aspectRatio.Height;
					db.Value.Update(info);
				}
				// Raised after the handle is disposed, so subscribers that read the ratio back
				// open their own connection and see the saved value.
				_projectAspectChanged.OnNext(Unit.Default);
			});
		}

		/// <summary>
		/// Uses the caller's open connection and returns one past the highest frame_order in the
		/// clip, or 0 for an empty clip; orders 0, 2 and 5 give 6.
		/// </summary>
		private int NextFrameOrder(SQLite.SQLiteConnection db, int clipId)
		{
			return _ioDispatcher.Invoke(() => {
				var nextStackPos = 0;
				if (db.Table<Frame>().Where(x => x.clip_id == clipId).Any()) {
					var frames = db.Table<Frame>().Where(x => x.clip_id == clipId).ToArray();
					nextStackPos = frames.Max(x => x.frame_order) + 1;
				}
				return nextStackPos;
			});
		}

		public void AppendFrameToClip(Guid projectId, int frameId, int clipId)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// The order is computed before clip_id changes, so appending a frame already
					// in that clip puts it after its own current order.
					var order = NextFrameOrder(db.Value, clipId);
					var frame = db.Value.Get<Frame>(frameId);
					frame.frame_order = order;
					frame.clip_id = clipId;
					db.Value.Update(frame);
				}
			});
		}

		public int AddBackgroundImage(Guid projectId, byte[] rawJpeg, byte[] previewJpeg, byte[] thumbJpeg)
		{
			return _ioDispatcher.Invoke(() => {
				var projDir = _storage.GetProjectDir(projectId);
				using (var db = _storage.Open(projectId)) {
					var bgImage = new BackgroundImage();
					// The empty row is inserted first to get an id, which then names the files as
					// "{id}.jpg".
					db.Value.Insert(bgImage);
					var bgId = bgImage._id;
					var strImgPath = string.Format("{0}.jpg", bgId);
					FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetBackgroundsRawFolder(projDir));
					FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetBackgroundsThumbFolder(projDir));
					FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetBackgroundsPreviewFolder(projDir));

					var rawImgPath = Path.Combine(FileSystemHelpers.GetBackgroundsRawFolder(projDir), strImgPath);
					var thumbImgPath = Path.Combine(FileSystemHelpers.GetBackgroundsThumbFolder(projDir), strImgPath);
					var previewImgPath = Path.Combine(FileSystemHelpers.GetBackgroundsPreviewFolder(projDir), strImgPath);

					// Stored paths are relative to the project directory and use backslashes;
					// GetBackgroundStream swaps these for forward slashes when it opens them.
					var strRawImgPath = "backgrounds\\raw\\" + strImgPath;
					var strThumbImgPath = "backgrounds\\thumb\\" + strImgPath;
					var strPreviewImgPath = "backgrounds\\preview\\" + strImgPath;

					// The files are written before the row's paths are saved, so the row points at
					// files only once all three exist.
					FileSystemHelpers.WriteBytesToFile(rawImgPath, rawJpeg);
					FileSystemHelpers.WriteBytesToFile(previewImgPath, previewJpeg);
					FileSystemHelpers.WriteBytesToFile(thumbImgPath, thumbJpeg);

					bgImage.rawpath = strRawImgPath;
					bgImage.thumbpath = strThumbImgPath;
					bgImage.previewpath = strPreviewImgPath;
					// This second write fills in the paths on the row inserted above.
					db.Value.Update(bgImage);
					return bgId;
				}
			});
		}

		public int CaptureFrame(Guid projectId, byte[] rawJpeg, byte[] previewJpeg, byte[] thumbJpeg, DisplayTransform displayTransform, int backgroundImage, ChromaKeyConfig chromaConfig)
		{
			return _ioDispatcher.Invoke(() => {
				var projDir = _storage.GetProjectDir(projectId);
				// Frame ids come from the project's next_frame_id counter, not from the database,
				// so the id is known before any file is written.
				var frameId = AllocFrameId(projectId, projDir);
				var strImgPath = string.Format("{0}.jpg", frameId);
				FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetRawFolder(projDir));
				FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetThumbFolder(projDir));
				FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetPreviewFolder(projDir));
				var rawImgPath = Path.Combine(FileSystemHelpers.GetRawFolder(projDir), strImgPath);
				var thumbImgPath = Path.Combine(FileSystemHelpers.GetThumbFolder(projDir), strImgPath);
				var previewImgPath = Path.Combine(FileSystemHelpers.GetPreviewFolder(projDir), strImgPath);
				var strRawImgPath = "frames\\raw\\" + strImgPath;
				var strThumbImgPath = "frames\\thumb\\" + strImgPath;
				var strPreviewImgPath = "frames\\preview\\" + strImgPath;
				// The three image files are written before the Frame row is inserted.
				FileSystemHelpers.WriteBytesToFile(rawImgPath, rawJpeg);
				FileSystemHelpers.WriteBytesToFile(previewImgPath, previewJpeg);
				FileSystemHelpers.WriteBytesToFile(thumbImgPath, thumbJpeg);
				var chromaRGB = chromaConfig.KeyColor.AsBytesRGB();
				using (var db = _storage.Open(projectId)) {
					// A new frame is not in any clip yet: clip_id is -1 and frame_order is 0 until
					// AppendFrameToClip or SetFrameClip places it.
					db.Value.Insert(new Frame {
						_id = frameId,
						clip_id = -1,
						frame_order = 0,
						rawpath = strRawImgPath,
						thumbpath = strThumbImgPath,
						previewpath = strPreviewImgPath,
						display_transform = (int)displayTransform,
						backgroundImage = backgroundImage,
						chromaKeyEnabled = chromaConfig.Enabled,
						chromaKeyColorRed = chromaRGB[0],
						chromaKeyColorGreen = chromaRGB[1],
						chromaKeyColorBlue = chromaRGB[2],
						chromaKeyColorTolerance = chromaConfig.ColorTolerance,
						chromaKeyGreyTolerance = chromaConfig.GreyTolerance
					});
				}
				return frameId;
			});
		}

		public int[] GetImportedAudioIds(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					return db.Value.Table<AudioFile>().ToArray().Select(x => x._id).ToArray();
				}
			});
		}

		public string GetAudioPath(Guid projectId, int audioClipId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// This path is the full path that CopyAudioFileToProject built, not one
					// relative to the project directory.
					return db.Value.Get<AudioFile>(audioClipId).path;
				}
			});
		}

		public string GetAudioDisplayName(Guid projectId, int audioClipId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					return db.Value.Get<AudioFile>(audioClipId).displayName;
				}
			});
		}

		public void UpdateAudioDisplayName(Guid projectId, int clipId, string newName)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var af = db.Value.Get<AudioFile>(clipId);
					af.displayName = newName;
					db.Value.Update(af);
				}
			});
		}

		public void DeleteAudioFile(Guid projectId, int clipId)
		{
			_ioDispatcher.Invoke(() => {
				var updatedFrames = new List<int>();
				// The path is read before this method opens its own connection, because
				// GetAudioPath opens and disposes one of its own.
				var path = GetAudioPath(projectId, clipId);
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var cues = db.Table<AudioCue>().Where(x => x.clipId == clipId).ToArray();
					foreach (var cue in cues) {
						// Only the first frame that points at each cue is cleared; CopyFrame gives
						// every copied frame its own cue.
						var frame = db.Table<Frame>().Where(x => x.audioCue == cue._id).FirstOrDefault();
						if (frame == null)
							continue;
						frame.audioCue = null;
						updatedFrames.Add(frame._id);
						db.Update(frame);
					}
					var projInfo = db.Table<ProjectInfo>().First();
					// The project-wide cue is cleared too when it uses this audio file.
					if (projInfo.audioCue != null && cues.Any(x => x._id == projInfo.audioCue)) {
						projInfo.audioCue = null;
						db.Update(projInfo);
					}
					// Cues are deleted only after frames and project info stop pointing at them,
					// and then the file and its AudioFile row go last.
					foreach (var cue in cues)
						db.Delete(cue);
					File.Delete(path);
					db.Delete<AudioFile>(clipId);
				}
				// Events go out after the connection handle is disposed, one for each frame whose
				// cue was cleared.
				foreach (var frameId in updatedFrames)
					_frameAudioCueChanged.OnNext(new Tuple<Guid,int>(projectId, frameId));
			});
		}

		public int AudioFileUsageCount(Guid projectId, int audioClipId)
		{
			return _ioDispatcher.Invoke(() => {
				// Counts every cue that uses the file, whether a frame or the project holds it.
				using (var db = _storage.Open(projectId))
					return db.Value.Table<AudioCue>().Where(x => x.clipId == audioClipId).Count();
			});
		}

		public int AddAudioFile(Guid projectId, Stream fileData, string displayName, string namePrefix, string extension)
		{
			return _ioDispatcher.Invoke(() => {
				// The file is copied before the row is inserted, so an AudioFile row always has a
				// path that was written.
				var path = CopyAudioFileToProject(projectId, fileData, namePrefix, extension);
				using (var db = _storage.Open(projectId)) {
					var af = new AudioFile() { path = path, displayName = displayName };
					db.Value.Insert(af);
					return af._id;
				}
			});
		}

		private string CopyAudioFileToProject(Guid projectId, Stream fileData, string namePrefix, string extension)
		{
			return _ioDispatcher.Invoke(() => {
				// Accepts an extension with or without its dot, so "mp3" and ".mp3" both give
				// ".mp3".
				if (!extension.StartsWith("."))
					extension = "." + extension;
				var audioDir = Path.Combine(_storage.GetProjectDir(projectId), DataConstants.AudioFolder);
				FileSystemHelpers.EnsureDirExists(audioDir);
				// A new Guid in each name keeps imports with the same prefix from overwriting one
				// another.
				var strPath = namePrefix + Guid.NewGuid().ToString() + extension;
				var path = Path.Combine(audioDir, strPath);
				using (var outFile = File.Create(path))
					fileData.CopyTo(outFile);
				return path;
			});
		}

		public void SetFrameAudioCue(Guid projectId, int frameId, int? audioClipId, TimeSpan trimStart, TimeSpan? trimDuration)
		{
			_ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var frame = db.Get<Frame>(frameId);
					// The old cue row is deleted rather than edited, so setting a cue always
					// creates a new AudioCue id.
					if (frame.audioCue != null)
						db.Delete<AudioCue>(frame.audioCue.Value);
					if (!audioClipId.HasValue)
						frame.audioCue = null;
					else {
						var cue = new AudioCue() {
							clipId = audioClipId.Value,
							trimStart = trimStart.Ticks,
							trimDuration = trimDuration.HasValue ? (long?)trimDuration.Value.Ticks : null
						};
						db.Insert(cue);
						frame.audioCue = cue._id;
					}
					db.Update(frame);
					// Raised on every call, clears included, before the connection handle is
					// disposed.
					_frameAudioCueChanged.OnNext(new Tuple<Guid, int>(projectId, frameId));
				}
			});
		}

		public void SetProjectAudioCue(Guid projectId, int? audioClipId, TimeSpan trimStart, TimeSpan? trimDuration)
		{
			// Works like SetFrameAudioCue on the project's ProjectInfo row, but raises no event.
			_ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var projInfo = db.Table<ProjectInfo>().First();
					if (projInfo.audioCue != null)
						db.Delete<AudioCue>(projInfo.audioCue.Value);
					if (!audioClipId.HasValue)
						projInfo.audioCue = null;
					else {
						var cue = new AudioCue() {
							clipId = audioClipId.Value,
							trimStart = trimStart.Ticks,
							trimDuration = trimDuration.HasValue ? (long?)trimDuration.Value.Ticks : null
						};
						db.Insert(cue);
						projInfo.audioCue = cue._id;
					}
					db.Update(projInfo);
				}
			});
		}

		public void DeleteFrame(Guid projectId, int frameId)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Get is called only to check that the frame exists before SetFrameClip runs.
					db.Value.Get<Frame>(frameId);
				}
				// The row and its files are kept; the frame is only detached by setting clip_id to
				// -1.
				SetFrameClip(projectId, frameId, -1);
			});
		}

		public void DeleteClip(Guid projectId, int clipId)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Only the Clips row is removed; frames keep their clip_id unless
					// ChangeAllFramesClip or SetFrameClip moves them.
					db.Value.Delete<Clip>(clipId);
				}
			});
		}

		public void ChangeAllFramesClip(Guid projectId, int srcClipId, int dstClipId)
		{ 
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// Frames keep their frame_order values when they move to the destination clip.
					var srcFrames = db.Value.Table<Frame>().Where(x => x.clip_id == srcClipId).ToList();
					foreach (var frame in srcFrames)
						frame.clip_id = dstClipId;
					db.Value.UpdateAll(srcFrames);
				}
			});
		}

		public void SetFrameClip(Guid projectId, int frameId, int clipId)
		{
			_ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var frame = db.Value.Get<Frame>(frameId);
					frame.clip_id = clipId;
					db.Value.Update(frame);
				}
			});
		}

		public int CopyFrame(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// The loaded object is changed and inserted again as the copy, so every field
					// but the id, order and cue is carried over from the source.
					var frame = db.Value.Get<Frame>(frameId);
					var projDir = _storage.GetProjectDir(projectId);
					var newId = AllocFrameId(projectId, projDir);
					// The copy goes at the end of the source frame's clip.
					var order = NextFrameOrder(db.Value, frame.clip_id);
					frame._id = newId;
					frame.frame_order = order;
					// The copy gets a cue of its own, so either frame's cue can change alone.
					if (frame.audioCue != null) {
						var cue = db.Value.Get<AudioCue>(frame.audioCue.Value);
						db.Value.Insert(cue);
						frame.audioCue = cue._id;
					}
					db.Value.Insert(frame);
					return newId;
				}
			});
		}

		public int GetFrameClip(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					return db.Value.Get<Frame>(frameId).clip_id;
				}
			});
		}

		public Tuple<AudioCue, int>[] GetAudioCuesForClip(Guid projectId, int clipId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					// Each cue is paired with its frame's position in the clip, not its
					// frame_order; with orders 0, 3 and 7, a cue on the order-7 frame gets index
					// 2.
					var allFramesInClip = db.Table<Frame>().Where(x => x.clip_id == clipId).OrderBy(x => x.frame_order).ToArray();
					var result = new List<Tuple<AudioCue, int>>();
					for (int i = 0; i < allFramesInClip.Length; i++) {
						var frame = allFramesInClip[i];
						if (frame.audioCue != null) {
							var cue = db.Get<AudioCue>(frame.audioCue.Value);
							result.Add(new Tuple<AudioCue, int>(cue, i));
						}
					}
					return result.ToArray();
				}
			});
		}

		public AudioCue GetFrameAudioCue(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var frame = db.Get<Frame>(frameId);
					// Null means the frame has no cue.
					if (frame.audioCue == null)
						return null;
					return db.Get<AudioCue>(frame.audioCue.Value);
				}
			});
		}

		public AudioCue GetProjectAudioCue(Guid projectId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var projInfo = db.Table<ProjectInfo>().First();
					// Null means the project has no project-wide cue.
					if (projInfo.audioCue == null)
						return null;
					return db.Get<AudioCue>(projInfo.audioCue.Value);
				}
			});
		}

		public int GetFrameIndex(Guid projectId, int frameId)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					// The position in the clip: deleted frames leave gaps in frame_order.
					var frame = db.Value.Get<Frame>(frameId);
					var clipId = frame.clip_id;
					var order = frame.frame_order;
					// Frames with orders 0, 3 and 7 give the order-7 frame index 2.
					return db.Value.Table<Frame>().Where(x => x.clip_id == clipId && x.frame_order < order).Count();
				}
			});
		}

		public void MoveFrame(Guid projectId, int frameId, int newIndex)
		{
			_ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var frame = db.Get<Frame>(frameId);
					var oldOrder = frame.frame_order;
					var clipId = frame.clip_id;
					// The position becomes the order value of the frame now there, as deleted
					// frames leave gaps in frame_order.
					newIndex = db.Table<Frame>().Where(x => x.clip_id == clipId).OrderBy(x => x.frame_order).ToArray()[newIndex].frame_order;
					frame.frame_order = newIndex;
					// The moved frame is saved first, and the shift queries exclude it by id so it
					// keeps its new order.
					db.Update(frame);
					// Orders 0,1,2,3, moving the frame at order 1 to index 3: it takes order 3,
					// and orders 2 and 3 drop to 1 and 2. When newIndex equals oldOrder, the else
					// range is empty and nothing else changes.
					if (newIndex > oldOrder) {
						var frames = db.Table<Frame>().Where(x => x.clip_id == clipId && x.frame_order > oldOrder && x.frame_order <= newIndex && x._id != frameId).ToList();
						foreach (var f in frames)
							f.frame_order--;
						db.UpdateAll(frames);
					} else {
						var frames = db.Table<Frame>().Where(x => x.clip_id == clipId && x.frame_order >= newIndex && x.frame_order < oldOrder && x._id != frameId).ToList();
						foreach (var f in frames)
							f.frame_order++;
						db.UpdateAll(frames);
					}
				}
			});
		}

		public void SwapFrames(Guid projectId, int frameIdA, int frameIdB)
		{
			_ioDispatcher.Invoke(() => {
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var frameA = db.Get<Frame>(frameIdA);
					var frameB = db.Get<Frame>(frameIdB);
					// Only the two order values trade places; clip_id is left as it is on both
					// frames.
					var frameAOrder = frameA.frame_order;
					frameA.frame_order = frameB.frame_order;
					frameB.frame_order = frameAOrder;
					db.Update(frameA);
					db.Update(frameB);
				}
			});
		}

		public void MoveClip(Guid projectId, int clipId, int newIndex)
		{
			_ioDispatcher.Invoke(() => {
				_storage.GetProjectDir(projectId);
				using (var dbRef = _storage.Open(projectId)) {
					var db = dbRef.Value;
					var origIdx = db.Get<Clip>(clipId).clip_order;
					// The position becomes the order value of the clip now there, as deleted clips
					// leave gaps in clip_order.
					newIndex = db.Table<Clip>().OrderBy(x => x.clip_order).ToArray()[newIndex].clip_order;
					// Raw SQL on the Clips table does the same shift as MoveFrame: moving order 0
					// to the clip at order 2 lowers orders 1 and 2 by one, and moving back up
					// raises the orders in between.
					db.Execute("update Clips set clip_order = ? where _id = ?", newIndex, clipId);
					if (newIndex > origIdx) {
						db.Execute("update Clips set clip_order = clip_order - 1 where clip_order > ? and clip_order <= ? and _id <> ?", origIdx, newIndex, clipId);
					} else {
						db.Execute("update Clips set clip_order = clip_order + 1 where clip_order >= ? and clip_order < ? and _id <> ?", newIndex, origIdx, clipId);
					}
				}
			});
		}

		/// <summary>
		/// Reads and bumps the project's next_frame_id counter on its own connection: a stored 5
		/// returns 5 and saves 6, so the next frame gets 6.
		/// </summary>
		private int AllocFrameId(Guid projectId, string projectDir)
		{
			return _ioDispatcher.Invoke(() => {
				using (var db = _storage.Open(projectId)) {
					var info = db.Value.Table<ProjectInfo>().First();
					var frameId = info.next_frame_id;
					info.next_frame_id += 1;
					db.Value.Update(info);
					return frameId;
				}
			});
		}
	}
}
