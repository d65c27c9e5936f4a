/*
 * Creates a new project on disk. It picks the next free "My Animation N" directory and makes its
 * frame image folders. It then creates the SQLite database with the current schema version, one
 * ProjectInfo row holding the default settings and one clip. It returns the new Guid with the
 * directory path.
 */
using System;
using System.IO;
using SQLite;

namespace AnimateItMobile.Core.DataLayer
{
    public static class ProjectInitialization
    {
        public static Tuple<Guid, string> MakeProject(string projectsDir)
        {
            var newProjectDir = FileSystemHelpers.FindNewProjectDir(projectsDir);

            // Creates the project directory; EnsureDirExists then adds frames/raw, frames/thumb
            // and frames/preview beneath it.
            Directory.CreateDirectory(newProjectDir);
            FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetRawFolder(newProjectDir));
            FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetThumbFolder(newProjectDir));
            FileSystemHelpers.EnsureDirExists(FileSystemHelpers.GetPreviewFolder(newProjectDir));

            var projectId = Guid.NewGuid();

            var name = Path.GetFileName(newProjectDir);
            var dbPath = Path.Combine(newProjectDir, DataConstants.DBFile);
            // The Create flag makes SQLite create project.sqlite, since the file does not exist
            // yet.
            var conn = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
            // ProjectStorage compares this stored version with DBVersion and skips any project
            // where they differ.
            conn.Execute("PRAGMA user_version = " + DataConstants.DBVersion + ";");

            conn.CreateTable<ProjectInfo>();
            conn.CreateTable<Clip>();
            conn.CreateTable<Frame>();
            conn.CreateTable<BackgroundImage>();
            conn.CreateTable<AudioFile>();
            conn.CreateTable<AudioCue>();

            // The project's display name is the directory name, and next_frame_id starts at 1.
            conn.Insert(new ProjectInfo()
            {
                projectId = projectId.ToString(),
                name = name,
                aspect_x = DataConstants.DefaultAspectX,
                aspect_y = DataConstants.DefaultAspectY,
base_frame_rate = DataConstants.DefaultBaseFrameRate,
                next_frame_id = 1
            });
            conn.Insert(new Clip()
            {
                clip_order = 0
            });
            // Closed here; ProjectStorage later opens the file through its own pooled connections.
            conn.Close();

            return new Tuple<Guid, string>(projectId, newProjectDir);
        }
    }
}
