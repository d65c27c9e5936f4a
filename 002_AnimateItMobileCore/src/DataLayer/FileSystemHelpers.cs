/*
 * Path layout and file helpers for the projects folder. Each project is a directory that holds
 * project.sqlite, and both frames and backgrounds are split into raw, thumb and preview
 * subfolders. A directory counts as a project when the database file exists in it.
 */
using System.Linq;
using System.IO;

namespace AnimateItMobile.Core.DataLayer
{
    public static class FileSystemHelpers
    {
        public static string FindNewProjectDir(string projectsDir)
        {
            // The counter starts at 1 and grows until a name is free. With "My Animation 1" and
            // "My Animation 2" present, it returns "My Animation 3". The directory is not created
            // here.
            var index = 0;
            string path = null;
            do
            {
                index++;
                path = Path.Combine(projectsDir, DataConstants.NewProjectDirPattern + index);
            } while (Directory.Exists(path));
            return path;
        }

        public static void EnsureDirExists(string dirPath)
        {
            // Directory.CreateDirectory also creates missing parents, so frames/raw can be made
            // before frames exists.
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        public static string GetRawFolder(string projectDir)
        {
            return Path.Combine(projectDir, DataConstants.FramesFolder, DataConstants.RawFolder);
        }

        public static string GetThumbFolder(string projectDir)
        {
            return Path.Combine(projectDir, DataConstants.FramesFolder, DataConstants.ThumbFolder);
        }

        public static string GetPreviewFolder(string projectDir)
        {
            return Path.Combine(projectDir, DataConstants.FramesFolder, DataConstants.PreviewFolder);
        }

        public static string GetBackgroundsRawFolder(string projectDir)
        {
            return Path.Combine(projectDir, DataConstants.BackgroundsFolder, DataConstants.RawFolder);
        }

        public static string GetBackgroundsThumbFolder(string projectDir)
        {
            return Path.Combine(projectDir, DataConstants.BackgroundsFolder, DataConstants.ThumbFolder);
        }

        public static string GetBackgroundsPreviewFolder(string projectDir)
        {
            return Path.Combine(projectDir, DataConstants.BackgroundsFolder, DataConstants.PreviewFolder);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at the path. The stream is closed even if
        /// Write throws.
        /// </summary>
        public static void WriteBytesToFile(string path, byte[] data)
        {
            using (var output = new FileStream(path, FileMode.Create))
            {
                output.Write(data, 0, data.Length);
                output.Flush();
            }
        }

        public static string[] GetAllProjectPaths(string projectsDir)
        {
            // Only direct subdirectories are scanned, and those without project.sqlite are
            // dropped.
            return Directory.EnumerateDirectories(projectsDir).Where(IsProjectDir).ToArray();
        }

        public static bool IsProjectDir(string dirPath)
        {
            // Checks only that the file exists. An unreadable or outdated database still passes,
            // and ProjectStorage filters those out afterwards.
            return File.Exists(Path.Combine(dirPath, DataConstants.DBFile));
        }
    }
}
