/*
 * Supplies an indexed sequence of watermark frames together with their playback rate. The null
 * provider reports zero frames. The image provider builds each frame from one embedded image
 * loaded through a BitmapCache, wrapped as a single fully opaque stored layer with chroma keying
 * switched off.
 */
using System;
using System.IO;
using System.Reflection;
using Android.Content.Res;
using AnimateItMobile.Droid;

namespace AnimateItMobile.Droid.FrameRenderer
{
    public abstract class PreambleWatermarkProvider
    {
        public abstract int Count { get; }

        public abstract float Fps { get; }

        public abstract FrameDescriptor GetDescriptor (int index, BitmapCache bitmapCache);
    }

    public class NullPreambleWatermarkProvider : PreambleWatermarkProvider
    {
        public override int Count {
            get { 
                return 0;
            }
        }

        public override float Fps {
            get {
                return 1;
            }
        }

        public override FrameDescriptor GetDescriptor (int index, BitmapCache bitmapCache)
        {
            // Count is zero, so every index is out of range.
            throw new IndexOutOfRangeException ();
        }
    }

    public class ImagePreambleWatermarkProvider : PreambleWatermarkProvider
    {
        readonly string template;
        readonly int imageCount;
        readonly AssetManager assets;

        public override int Count {
            get { 
                return imageCount;
            }
        }

        public override float Fps {
            get {
                return 12.5f;
            }
        }

        public ImagePreambleWatermarkProvider (int imageCount, string pathTemplate, AssetManager assets)
        {
            this.assets = assets;
            this.template = pathTemplate;
            this.imageCount = imageCount;
        }

        public override FrameDescriptor GetDescriptor (int index, BitmapCache bitmapCache)
        {
            // Indices 0 through imageCount inclusive pass this check.
            if (index > imageCount) {
                throw new IndexOutOfRangeException ();
            }

            // Only index == imageCount reverses: with imageCount 4, index 4 gives 4/4 = 1 (odd)
            // and 4 % 4 = 0, so imageIndex becomes 4 - 0 - 1 = 3. Index 2 gives 0 (even) and stays
            // 2.
            bool isReverse = (index / imageCount) % 2 != 0;

            int imageIndex = index % imageCount;

            if (isReverse) {
                imageIndex = imageCount - imageIndex - 1;
            }

            // The template's {0} gets a one-based number, so imageIndex 3 loads image 4.
            int indexOneBased = imageIndex + 1;
            string path = string.Format (template, indexOneBased);

            // The path names a manifest resource of the executing assembly. The stream is disposed
            // once Load returns.
            using (Stream stream = Assembly.GetExecutingAssembly ().GetManifestResourceStream (path)) {
                var image = bitmapCache.Load (stream);

                return new FrameDescriptor (new FrameStoredLayer () { 
                    Opacity = 1, 
                    FrameImage = image,
                    ChromaConfig = new AnimateItMobile.Core.ChromaKeyConfig(false, new AnimateItMobile.Core.Color3f(0, 1, 0), 0, 0),
                });
            }
        }
    }
}
