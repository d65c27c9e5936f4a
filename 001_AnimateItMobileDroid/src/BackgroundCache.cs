/*
 * Loads background images as Android bitmaps off the calling thread and keeps one result per image
 * id and scale. GetBitmapAsync stores a Lazy task per key in a concurrent dictionary, so
 * concurrent callers for the same key share one decode. The decode reads built-in default images
 * from their own stream, downsampling them for preview and thumbnail scales, and reads other
 * images at the requested scale from the data layer. Dispose recycles the bitmaps of finished
 * loads and empties the map.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using AnimateItCore;
using AnimateItMobile.Core;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.DefaultImages;
using System.Threading;
using Debug = System.Diagnostics.Debug;

namespace AnimateItMobile.Droid
{
    public class BackgroundCache : IDisposable
    {
        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        /// <summary>
        /// Keyed on id and scale together, so each scale of the same image is decoded and stored
        /// separately.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<int, BackgroundImageScale>, Lazy<Task<Bitmap>>> loadedImages = new ConcurrentDictionary<Tuple<int, BackgroundImageScale>, Lazy<Task<Bitmap>>>();

        public BackgroundCache(DataAccessLayer dataLayer, Guid projectId)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
        }

        public void Dispose()
        {
            foreach (var item in loadedImages.Values)
            {
                // Only loads that succeeded are recycled; a load still running or one that failed
                // is left alone.
                if (item.Value.Status == TaskStatus.RanToCompletion)
                {
                    item?.Value?.Result?.Recycle();
                }
            }
            loadedImages.Clear();
        }

        public Task<Bitmap> GetBitmapAsync(int id, BackgroundImageScale scale)
        {
            // GetOrAdd may build more than one Lazy under a race, but only the stored one is ever
            // read, and ExecutionAndPublication runs its factory once, so each key starts at most
            // one decode.
            Func<Tuple<int, BackgroundImageScale>, Lazy<Task<Bitmap>>> factory = (newIdAndScale) => new Lazy<Task<Bitmap>>(() => TaskBuilder(newIdAndScale.Item1, newIdAndScale.Item2), LazyThreadSafetyMode.ExecutionAndPublication);
            return loadedImages.GetOrAdd(Tuple.Create(id, scale), factory).Value;
        }

        private Task<Bitmap> TaskBuilder(int id, BackgroundImageScale scale)
        {
            // The cached task is kept whatever its outcome, so a decode that throws leaves a
            // faulted task that later calls for the same key receive again.
            return Task.Run(() => DecodeImage(id, scale));
        }

        private Bitmap DecodeImage(int id, BackgroundImageScale scale)
        {
            if (DefaultBackgroundImages.IsDefaultImage(id))
            {
                using (var stream = DefaultBackgroundImages.GetImageStream(id))
                {
                    if (scale == BackgroundImageScale.Raw)
                    {
                        return BitmapFactory.DecodeStream(stream);
                    }
                    else
                    {
                        // For default images, it is easier to just load the image
                        // at an appropriate scale rather than deal with the mirror
                        var height = scale == BackgroundImageScale.Preview ? DataConstants.PreviewHeight : DataConstants.ThumbnailHeight;
                        // Width follows a 16:9 shape; a height of 180 would give 320.
                        var width = height * 16 / 9;
                        return BackgroundCache.DecodeSampledBitmap(stream, width, height);
                    }
                }
            }
            else
            {
                using (var stream = _dataLayer.GetBackgroundStream(_projectId, id, scale))
                {
                    return BitmapFactory.DecodeStream(stream);
                }
            }
        }

        /// <summary>
        /// Decodes a stream downsampled by a power of two so the result is no smaller than the
        /// requested size in either dimension.
        /// </summary>
        public static Bitmap DecodeSampledBitmap(Stream stream, int reqWidth, int reqHeight)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // The bounds pass moves the stream, so its position is restored for the real decode;
            // this needs a seekable stream.
            var position = stream.Position;
            BitmapFactory.DecodeStream(stream, null, options);
            stream.Position = position;

            var sampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            options.InSampleSize = sampleSize;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeStream(stream, null, options);
        }

        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            var height = options.OutHeight;
            var width = options.OutWidth;
            var inSampleSize = 1;

            // Images already within the requested size keep a sample size of 1.
            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = height / 2;
                var halfWidth = width / 2;
                // Doubles while the halved image would still cover the request: 1920x1080 for
                // 320x180 gives 960x540, then 480x270, then stops at 4 because 240 is below 320,
                // giving a 480x270 result.
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

    }
}
