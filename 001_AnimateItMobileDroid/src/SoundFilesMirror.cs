using System.IO;
using AnimateItMobile.Core.DefaultSounds;

namespace AnimateItMobile.Droid
{
    /// <summary>
    /// Keeps the built-in sounds (Core's embedded resources) as files in a cache folder, so they are
    /// decoded and played like imported clips. Each file is written on first use.
    /// </summary>
    public class SoundFilesMirror
    {
        private readonly string _cacheDir;
        private readonly object _lock = new object();

        public SoundFilesMirror(string cacheDir)
        {
            _cacheDir = cacheDir;
            Directory.CreateDirectory(cacheDir);
        }

        /// <summary>
        /// The path of the file holding the built-in sound with this (negative) id.
        /// </summary>
        public string GetSoundFilePath(int soundId)
        {
            var info = DefaultSoundFiles.Sounds[soundId];
            var path = Path.Combine(_cacheDir, info.ResourceName);
            lock (_lock)
            {
                if (!File.Exists(path))
                {
                    using (var resource = info.OpenStream())
                    {
                        if (resource == null)
                            throw new FileNotFoundException("No embedded sound " + info.ResourceName);
                        // Written under another name first, so a half-written file is never taken
                        // for the sound.
                        var partPath = path + ".part";
                        using (var file = File.Create(partPath))
                            resource.CopyTo(file);
                        File.Move(partPath, path, true);
                    }
                }
            }
            return path;
        }
    }
}
