/*
 * Shared names and defaults for project storage: folder and file names inside each project, the
 * schema version, and the values a new project starts with.
 */
namespace AnimateItMobile.Core.DataLayer
{
    public static class DataConstants
    {
        public const string ProjectsFolder = "projects";
        public const string DBFile = "project.sqlite";
        /// <summary>
        /// The trailing space matters: FindNewProjectDir appends a counter to it, giving names like
        /// "My Animation 1".
        /// </summary>
        public const string NewProjectDirPattern = "My Animation ";
        public const int DBVersion = 17;

        public const string FramesFolder = "frames";
        public const string RawFolder = "raw";
        public const string ThumbFolder = "thumb";
        public const string PreviewFolder = "preview";
        public const string AudioFolder = "audio";
        public const string BackgroundsFolder = "backgrounds";

        public const int ThumbnailHeight = 81;
        public const int PreviewHeight = 360;

        public const int DefaultAspectX = 16;
        public const int DefaultAspectY = 9;
        public const float DefaultBaseFrameRate = 12f;
    }
}
