/*
 * Pools decoded Android bitmaps by exact size so a new image file with the same width and height
 * can be decoded into memory that is already allocated. Load first reads only the file's bounds,
 * takes a matching bitmap out of the pool if there is one, and decodes into it; otherwise it
 * decodes a fresh mutable bitmap. Each result is wrapped in a CachedBitmap whose Dispose hands it
 * back to Free, which appends it to the pool and recycles the oldest entries beyond maxSize.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;

namespace AnimateItCore
{
    public class CachedBitmap : IDisposable
    {
        public Bitmap AndroidBmp { get; private set; }
        private Action<CachedBitmap> onDispose;

        public CachedBitmap(Bitmap bmp, Action<CachedBitmap> onDispose)
        {
            this.AndroidBmp = bmp;
            this.onDispose = onDispose;
        }

        public void Dispose()
        {
            // The callback runs at most once; clearing it makes a second Dispose do nothing, so
            // the same bitmap is not pooled twice.
            if (onDispose != null)
            {
                onDispose(this);
                onDispose = null;
            }
        }
    }

    public class BitmapCache
    {
        private int maxSize;
        private List<Bitmap> lruCache = new List<Bitmap>();

        public BitmapCache(int maxSize)
        {
            this.maxSize = maxSize;
        }

        public CachedBitmap Load(string filename)
        {
            var options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // With InJustDecodeBounds set, the decode only fills OutWidth and OutHeight and
            // allocates no pixels.
            BitmapFactory.DecodeFile(filename, options);

            var reusable = FindMatch(options);
            if (reusable == null)
            {
                options.InJustDecodeBounds = false;
                options.InMutable = true;
                options.InSampleSize = 1;
                return new CachedBitmap(BitmapFactory.DecodeFile(filename, options), this.Free);
            }

            options.InJustDecodeBounds = false;
            options.InMutable = true;
            options.InSampleSize = 1;
            // InBitmap makes the decoder write into the pooled bitmap, which is why the decode's
            // return value is ignored and reusable is returned.
            options.InBitmap = reusable;

            BitmapFactory.DecodeFile(filename, options);

            return new CachedBitmap(reusable, this.Free);
        }

        private Bitmap FindMatch(BitmapFactory.Options options)
        {
            for (int i = 0; i < lruCache.Count; i++)
            {
                var bmp = lruCache[i];
                if (bmp.Width == options.OutWidth && bmp.Height == options.OutHeight)
                {
                    // Removing the match hands it to the caller until its wrapper is disposed.
                    lruCache.RemoveAt(i);
                    return bmp;
                }
            }

            return null;
        }

        private void Free(CachedBitmap bitmap)
        {
            lruCache.Add(bitmap.AndroidBmp);

            // With maxSize 2, a third returned bitmap recycles index 0, the one returned earliest.
            while (lruCache.Count > maxSize)
            {
                lruCache[0].Recycle();
                lruCache.RemoveAt(0);
            }
        }

    }
}
