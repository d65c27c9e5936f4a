/*
 * Maps negative image ids to the background JPEGs embedded as resources: id -1 is the first name
 * in ResourceNames, -2 the second, and so on. EnumerateImageIds yields -1 down to -count,
 * IsDefaultImage tests that same range, and GetImageStream turns an id back into an index and
 * opens the matching resource stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AnimateItMobile.Core.DefaultImages
{
    public static class DefaultBackgroundImages
    {
        private static readonly string[] ResourceNames =
            new string[]
            {
                "AnimateItMobile.Core.DefaultImages.beach.jpg", 
                "AnimateItMobile.Core.DefaultImages.city_street.jpg", 
                "AnimateItMobile.Core.DefaultImages.empty_street.jpg", 
                "AnimateItMobile.Core.DefaultImages.winter_forest.jpg"
            };

        private static int ImageCount
        {
            get { return ResourceNames.Length; }
        }

        public static System.IO.Stream GetImageStream(int id)
        {
            // Turns the id back into an array index: -1 gives 0 and -4 gives 3. Any id outside
            // -count..-1 makes the array lookup throw.
            var idx = -(id) - 1;
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = ResourceNames[idx];
            return assembly.GetManifestResourceStream(resourceName);
        }

        public static IEnumerable<int> EnumerateImageIds()
        {
            return Enumerable.Range(1,ImageCount).Select(x => -x);
        }

        public static bool IsDefaultImage(int id)
        {
            // True only for -count..-1; with four names, -4 passes while -5 and 0 fail.
            return id <= (-1) && !(id < (-ImageCount));
        }
    }
}
