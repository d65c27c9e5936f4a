/*
 * Pools mutable Android bitmaps by exact width and height so an image decoded from a stream can
 * reuse an earlier bitmap's memory, with every pool operation taken under a lock on the cache.
 * Load reads the stream's bounds, takes a same-size bitmap from the pool and decodes into it if
 * one exists, or decodes a new one, and records the wrapper in allocatedBitmaps. Disposing a
 * wrapper calls Free, which moves the bitmap back into the pool and recycles the oldest entries
 * beyond maxSize. Flush empties the pool; Dispose also stops later returns from being pooled.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using System.IO;
using Android.Content.Res;
using Android.Provider;

namespace AnimateItMobile.Droid
{
    public class CachedBitmap : IDisposable
    {
        private Bitmap androidBmp;
        private bool isDisposed = false;
        private Action<CachedBitmap, Bitmap> onDispose;

        public Bitmap AndroidBmp
        {
            // Throws ObjectDisposedException once disposed, since the bitmap may by then be back
            // in the pool and overwritten by another load.
            get { if (isDisposed) throw new ObjectDisposedException("CachedBitmap"); return androidBmp; }
        }

        public CachedBitmap(Bitmap bmp, Action<CachedBitmap, Bitmap> onDispose)
        {
            this.androidBmp = bmp;
            this.onDispose = onDispose;
        }

        /// <summary>
        /// Gives the bitmap back once; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;
            // The bitmap is passed explicitly because the getter would throw now that isDisposed
            // is set.
            onDispose?.Invoke(this, androidBmp);
        }

        /// <summary>
        /// The empty callback means disposing only blocks the getter; the bitmap is neither pooled
        /// nor recycled.
        /// </summary>
        public static CachedBitmap NoCache(Bitmap androidBmp) { return new CachedBitmap(androidBmp, (CachedBitmap cb, Bitmap bmp) => { }); }
    }


    public class BitmapCache : IDisposable
    {
        private int maxSize;
        private List<Bitmap> lruCache = new List<Bitmap>();
        private bool isDisposed = false;

        /// <summary>
        /// Wrappers handed out and not yet returned; Free removes each one as it comes back.
        /// </summary>
        private HashSet<CachedBitmap> allocatedBitmaps = new HashSet<CachedBitmap>();

        public BitmapCache(int maxSize)
        {
            this.maxSize = maxSize;
        }

        public void Dispose()
        {
            lock (this)
            {
                isDisposed = true;
                foreach (var bmp in lruCache)
                    bmp.Recycle();
                lruCache.Clear();
                // Bitmaps still held by callers are not recycled here; when they are returned,
                // Free sees isDisposed and leaves them as they are.
                allocatedBitmaps.Clear();
            }
        }

        /// <summary>
        /// Unlike Dispose, the cache stays usable and bitmaps still handed out can be pooled again
        /// later.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                foreach (var bmp in lruCache)
                    bmp.Recycle();
                lruCache.Clear();
            }
        }


        public CachedBitmap Load(Stream stream)
        {
            lock (this)
            {
                var options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                // The bounds pass moves the stream, so its position is restored for the real
                // decode; this needs a seekable stream.
                var position = stream.Position;
                BitmapFactory.DecodeStream(stream, null, options);
                stream.Position = position;

                var reusable = FindMatch(options);
                if (reusable == null)
                {
                    options.InJustDecodeBounds = false;
                    options.InMutable = true;
                    options.InSampleSize = 1;
                    var newAlloc = new CachedBitmap(BitmapFactory.DecodeStream(stream, null, options), this.Free);
                    allocatedBitmaps.Add(newAlloc);
                    return newAlloc;
                }

                options.InJustDecodeBounds = false;
                options.InMutable = true;
                options.InSampleSize = 1;
                // The decoder writes into the pooled bitmap, so its return value is ignored and
                // reusable is wrapped instead.
                options.InBitmap = reusable;

                BitmapFactory.DecodeStream(stream, null, options);

                var existingAlloc = new CachedBitmap(reusable, this.Free);
                allocatedBitmaps.Add(existingAlloc);
                return existingAlloc;
            }
        }

        private Bitmap FindMatch(BitmapFactory.Options options)
        {
            for (int i = 0; i < lruCache.Count; i++)
            {
                var bmp = lruCache[i];
                // Only exact size matches are reused; removal hands ownership to the caller until
                // the wrapper is disposed.
                if (bmp.Width == options.OutWidth && bmp.Height == options.OutHeight)
                {
                    lruCache.RemoveAt(i);
                    return bmp;
                }
            }

            return null;
        }

        private void Free(CachedBitmap bitmap, Bitmap androidBmp)
        {
            // Once the cache is disposed, returned bitmaps are not pooled and are left as they
            // are. The lock keeps the pool whole while other threads load or flush.
            lock (this)
            {
                if (!isDisposed)
                {
                    allocatedBitmaps.Remove(bitmap);
                    lruCache.Add(androidBmp);

                    // With maxSize 3, a fourth pooled bitmap recycles index 0, the one returned
                    // earliest.
                    while (lruCache.Count > maxSize)
                    {
                        lruCache[0].Recycle();
                        lruCache.RemoveAt(0);
                    }
                }
            }
        }

    }
}
