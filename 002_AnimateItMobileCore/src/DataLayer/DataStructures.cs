/*
 * Enums and sqlite-net row classes for a project database. The Table and Column attributes fix
 * each table and column name, and ProjectInitialization creates every table from these classes.
 * ProjectStorage lists only databases whose user_version equals DataConstants.DBVersion, so that
 * number and these classes have to be changed together.
 */
using SQLite;

namespace AnimateItMobile.Core.DataLayer
{
    /// <summary>
    /// Frame orientation. CommandLayer.CaptureFrame takes a value of this type, while the Frame row
    /// stores display_transform as an int.
    /// </summary>
    public enum DisplayTransform
    {
        Normal,
        FlipHorizontal,
        FlipVertical,
        Rotate180
    }

    /// <summary>
    /// Names one of three image sizes; the same three names appear as the raw, preview and thumb
    /// folder constants in DataConstants.
    /// </summary>
    public enum BackgroundImageScale
    {
        Raw,
        Preview,
        Thumb
    }

    [Table("ProjectInfo")]
    public class ProjectInfo
    {
        /// <summary>
        /// IdForProject reads the projectId of the first row, and MakeProject inserts exactly one
        /// row here.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public int _id { get; set; }

        /// <summary>
        /// The Guid is stored in string form, and ProjectStorage parses it back with new Guid(...).
        /// </summary>
        [Column("projectId")]
        public string projectId { get; set; }

        [Column("name")]
        public string name { get; set; }

        /// Aspect ratio X value
        [Column("aspect_x")]
        public int aspect_x { get; set; }

        /// Aspect ratio Y value
        [Column("aspect_y")]
        public int aspect_y { get; set; }

        /// Base frame rate of the project.
        [Column("base_frame_rate")]
        public float base_frame_rate { get; set; }

        /// The next frame id to be allocated for this project.
        [Column("next_frame_id")]
        public int next_frame_id { get; set; }

        /// The cue for the audio that should accompany these frames.
        [Column("audioCue")]
        public int? audioCue { get; set; }
    }

    /// <summary>
    /// A new project starts with one clip whose clip_order is 0.
    /// </summary>
    [Table("Clips")]
    public class Clip
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public int _id { get; set; }

        [Column("clip_order")]
        public int clip_order { get; set; }
    }

    [Table("frames")]
    public class Frame
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public int _id { get; set; }

        [Column("clip_id")]
        public int clip_id { get; set; }

        [Column("frame_order")]
        public int frame_order { get; set; } 

        /// <summary>
        /// FileSystemHelpers places the three image sizes under frames/raw, frames/thumb and
        /// frames/preview inside the project directory.
        /// </summary>
        [Column("rawpath")]
        public string rawpath { get; set; }

        [Column("thumbpath")]
        public string thumbpath { get; set; }

        [Column("previewpath")]
        public string previewpath { get; set; }

        [Column("display_transform")]
        public int display_transform { get; set; }

        [Column("audioCue")]
        public int? audioCue { get; set; }

        /// <summary>
        /// backgroundImage is a plain int, so unlike audioCue this column cannot hold NULL.
        /// </summary>
        [Column("backgroundImage")]
        public int backgroundImage { get; set; }

        /// <summary>
        /// Chroma key settings are spread over six columns: this flag, three int colour channels
        /// and two double tolerances.
        /// </summary>
        [Column("chromaKeyEnabled")]
        public bool chromaKeyEnabled { get; set; }

        [Column("chromaKeyColorRed")]
        public int chromaKeyColorRed { get; set; }

        [Column("chromaKeyColorGreen")]
        public int chromaKeyColorGreen { get; set; }

        [Column("chromaKeyColorBlue")]
        public int chromaKeyColorBlue { get; set; }

        [Column("chromaKeyColorTolerance")]
        public double chromaKeyColorTolerance { get; set; }

        [Column("chromaKeyGreyTolerance")]
        public double chromaKeyGreyTolerance { get; set; }
    }

    [Table("AudioCue")]
    public class AudioCue
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public int _id { get; set; }

        [Column("clipId")]
        public int clipId { get; set; }

        /// <summary>
        /// Both trim values are long; trimDuration may be NULL, but trimStart may not.
        /// </summary>
        [Column("trimStart")]
        public long trimStart { get; set; }

        [Column("trimDuration")]
        public long? trimDuration { get; set; }
    }

    [Table("AudioFile")]
    public class AudioFile
    {
        /// <summary>
        /// Same key setup as the other tables, written as one combined attribute list.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int _id { get; set; }

        [Column("path")]
        public string path { get; set; }

        [Column("displayName")]
        public string displayName { get; set; }
    }

    [Table("BackgroundImage")]
    public class BackgroundImage
    {
        [PrimaryKey]
        [AutoIncrement]
        [Column("_id")]
        public int _id { get; set; }

        [Column("rawpath")]
        public string rawpath { get; set; }

        [Column("previewpath")]
        public string previewpath { get; set; }

        [Column("thumbpath")]
        public string thumbpath { get; set; }
    }
}
