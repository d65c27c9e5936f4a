/*
 * Lists the built-in music and sound-effect clips that are embedded as resources. Each has a fixed
 * negative id, so it cannot clash with imported audio clips, which use ids of zero and above. The
 * static constructor indexes the array by id into a dictionary. ResolveDisplayName looks in that
 * dictionary first and asks the data layer about any other id. Each DefaultSoundInfo opens its own
 * resource stream when asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AnimateItMobile.Core.DataLayer;

namespace AnimateItMobile.Core.DefaultSounds
{
    /// <summary>
    /// One built-in sound: its reserved negative id, the full manifest resource name, the label
    /// shown to the user, and whether the file is WAV.
    /// </summary>
    public class DefaultSoundInfo
    {
        public int Id { get; private set; }

        public string ResourceName { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsWav { get; private set; }

        public DefaultSoundInfo(int id, string resourceName, string displayName)
        {
            // Rejects zero and positive ids so built-in and imported clips can share one id space
            // without overlapping.
            if (id >= 0)
                throw new ArgumentException("id must be < 0. Ids >= 0 are reserved for imported audio clips.");
            this.Id = id;
            this.ResourceName = resourceName;
            this.DisplayName = displayName;
            // Decided by the resource name's suffix alone, with a case-sensitive match:
            // "Crowd.mp3" and "PolarWind.mp3" give false, and a name ending in ".WAV" would also
            // give false.
            this.IsWav = resourceName.EndsWith(".wav");
        }

        /// <summary>
        /// Each call opens a new stream that the caller must dispose; GetManifestResourceStream
        /// returns null if no resource has that name.
        /// </summary>
        public Stream OpenStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);
        }
    }

    public static class DefaultSoundFiles
    {
        /// <summary>
        /// Namespace-style prefixes that form full resource names; they must match the folders the
        /// files are embedded under.
        /// </summary>
        private const string PrefixMusic = "AnimateItMobile.Core.DefaultSounds.Music.";
        private const string PrefixSfx = "AnimateItMobile.Core.DefaultSounds.Sfx.";
        /// <summary>
        /// Prefixes shown before each label so that music and effects can be told apart in a single
        /// list.
        /// </summary>
        private const string DisplayPrefixMusic = "[Music] ";
        private const string DisplayPrefixSfx = "[Effects] ";

        /// <summary>
        /// Music uses ids -5 to -12 and effects use -1000 to -1030. Ids must stay unique and stay
        /// below zero, or the constructor and the static constructor throw.
        /// </summary>
        private static readonly DefaultSoundInfo[] AllSounds =
        {
            new DefaultSoundInfo(-5, PrefixMusic + "ComicalBanjo.mp3", DisplayPrefixMusic + "Comical Banjo"),
            new DefaultSoundInfo(-6, PrefixMusic + "DeepSea.mp3", DisplayPrefixMusic + "Deep Sea"),
            new DefaultSoundInfo(-7, PrefixMusic + "GreenDaze.mp3", DisplayPrefixMusic + "Green Daze"),
            new DefaultSoundInfo(-8, PrefixMusic + "Horror.mp3", DisplayPrefixMusic + "Horror"),
            new DefaultSoundInfo(-9, PrefixMusic + "NocturnalSuperhero.mp3", DisplayPrefixMusic + "Nocturnal Superhero"),
            new DefaultSoundInfo(-10, PrefixMusic + "OverTime.mp3", DisplayPrefixMusic + "Over Time"),
            new DefaultSoundInfo(-11, PrefixMusic + "Ragtime.mp3", DisplayPrefixMusic + "Ragtime"),
            new DefaultSoundInfo(-12, PrefixMusic + "WalkInThePark.mp3", DisplayPrefixMusic + "Walk In The Park"),
            new DefaultSoundInfo(-1000, PrefixSfx + "Bells.wav", DisplayPrefixSfx + "Bells"),
            new DefaultSoundInfo(-1001, PrefixSfx + "Bomb.wav", DisplayPrefixSfx + "Bomb"),
            new DefaultSoundInfo(-1002, PrefixSfx + "Bubbles.wav", DisplayPrefixSfx + "Bubbles"),
            new DefaultSoundInfo(-1003, PrefixSfx + "Buzz.wav", DisplayPrefixSfx + "Buzz"),
            new DefaultSoundInfo(-1004, PrefixSfx + "Cannon.wav", DisplayPrefixSfx + "Cannon"),
            new DefaultSoundInfo(-1005, PrefixSfx + "CarStarting.wav", DisplayPrefixSfx + "Car Starting"),
            new DefaultSoundInfo(-1006, PrefixSfx + "Chickens.wav", DisplayPrefixSfx + "Chickens"),
            new DefaultSoundInfo(-1007, PrefixSfx + "Cow.wav", DisplayPrefixSfx + "Cow"),
            new DefaultSoundInfo(-1008, PrefixSfx + "Crowd.mp3", DisplayPrefixSfx + "Crowd"),
            new DefaultSoundInfo(-1009, PrefixSfx + "Crows.wav", DisplayPrefixSfx + "Crows"),
            new DefaultSoundInfo(-1010, PrefixSfx + "DogBark.wav", DisplayPrefixSfx + "Dog Barking"),
            new DefaultSoundInfo(-1011, PrefixSfx + "Doorbell.wav", DisplayPrefixSfx + "Doorbell"),
            new DefaultSoundInfo(-1012, PrefixSfx + "DoorClose.wav", DisplayPrefixSfx + "Door Closing"),
            new DefaultSoundInfo(-1013, PrefixSfx + "DoorOpen.wav", DisplayPrefixSfx + "Door Opening"),
            new DefaultSoundInfo(-1014, PrefixSfx + "FootstepsGravel.wav", DisplayPrefixSfx + "Footsteps - Gravel"),
            new DefaultSoundInfo(-1015, PrefixSfx + "FootstepsIndoor.wav", DisplayPrefixSfx + "Footsteps - Indoors"),
            new DefaultSoundInfo(-1016, PrefixSfx + "Gunshot.wav", DisplayPrefixSfx + "Gunshot"),
            new DefaultSoundInfo(-1017, PrefixSfx + "JetPass.wav", DisplayPrefixSfx + "Jet flying past"),
            new DefaultSoundInfo(-1018, PrefixSfx + "Lasers.wav", DisplayPrefixSfx + "Lasers"),
            new DefaultSoundInfo(-1019, PrefixSfx + "MachineGun.wav", DisplayPrefixSfx + "Machine Gun"),
            new DefaultSoundInfo(-1020, PrefixSfx + "PistonEngine.wav", DisplayPrefixSfx + "Piston Engine"),
            new DefaultSoundInfo(-1021, PrefixSfx + "PolarWind.mp3", DisplayPrefixSfx + "Polar Wind"),
            new DefaultSoundInfo(-1022, PrefixSfx + "Rain.wav", DisplayPrefixSfx + "Rain"),
            new DefaultSoundInfo(-1023, PrefixSfx + "Rainforest.wav", DisplayPrefixSfx + "Rainforest"),
            new DefaultSoundInfo(-1024, PrefixSfx + "RunningWater.wav", DisplayPrefixSfx + "Running Water"),
            new DefaultSoundInfo(-1025, PrefixSfx + "Seagulls.wav", DisplayPrefixSfx + "Seagulls"),
            new DefaultSoundInfo(-1026, PrefixSfx + "Sheep.wav", DisplayPrefixSfx + "Sheep"),
            new DefaultSoundInfo(-1027, PrefixSfx + "Thunder.wav", DisplayPrefixSfx + "Thunder"),
            new DefaultSoundInfo(-1028, PrefixSfx + "TyreScreech.wav", DisplayPrefixSfx + "Tyre Screech"),
            new DefaultSoundInfo(-1029, PrefixSfx + "Ufo.wav", DisplayPrefixSfx + "Ufo"),
            new DefaultSoundInfo(-1030, PrefixSfx + "Waves.wav", DisplayPrefixSfx + "Waves")
        };

        /// <summary>
        /// Filled once by the static constructor and only read after that.
        /// </summary>
        private static Dictionary<int, DefaultSoundInfo> soundsById;

        /// <summary>
        /// Exposes the dictionary only through its read-only interface, so callers can look sounds
        /// up but cannot add to it.
        /// </summary>
        public static IReadOnlyDictionary<int, DefaultSoundInfo> Sounds
        {
            get { return soundsById; }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id. A repeated id in AllSounds would therefore make
        /// the whole type fail to initialise on first use.
        /// </summary>
        static DefaultSoundFiles()
        {
            soundsById = new Dictionary<int, DefaultSoundInfo>();
            foreach (var info in AllSounds)
            {
                soundsById.Add(info.Id, info);
            }
        }

        /// <summary>
        /// Built-in ids are answered from the table without touching the database: -1008 returns
        /// "[Effects] Crowd". Any other id, such as 3, is looked up as an imported clip in the
        /// given project.
        /// </summary>
        public static string ResolveDisplayName(DataAccessLayer dataLayer, Guid projectId, int id)
        {
            if (Sounds.ContainsKey(id))
            {
                return Sounds[id].DisplayName;
            }
            return dataLayer.GetAudioDisplayName(projectId, id);
        }
    }
}
