/*
 * Shares one disposable value per key among several borrowers. Alloc builds the value with the
 * constructor delegate on first use, or else raises its count. Disposing the returned PooledObject
 * calls Release, which lowers the count and disposes the value at zero. For example, two Alloc(A)
 * calls give a count of 2; the first dispose leaves 1, and the second removes and disposes the
 * value. All access is under lock(this).
 */
using System;
using System.Collections.Generic;

namespace AnimateItMobile.Core.DataLayer
{
    /// <summary>
    /// Represents a keyed collection of refcounted objects that are removed when their refcount reaches zero.
    /// </summary>
    public class RefcountedObjectPool<TKey, TValue> : IDisposable where TValue : IDisposable
    {
        private readonly Func<TKey, TValue> _constructor;
        private Dictionary<TKey, RefcountedObject> _pool = new Dictionary<TKey, RefcountedObject>();

        public RefcountedObjectPool(Func<TKey, TValue> constructor)
        {
            _constructor = constructor;
        }

        public void Dispose()
        {
            lock (this)
            {
                foreach (var pair in _pool)
                {
                    pair.Value.value.Dispose();
                }
                _pool.Clear();
            }
        }

        /// <summary>
        /// Allocate a reference to a specific key. Returns an object that will deallocate the reference when disposed.
        /// </summary>
        public PooledObject<TValue> Alloc(TKey key)
        {
            lock (this)
            {
                RefcountedObject storedRef;
                // The constructor delegate runs inside the lock, so a slow construction blocks
                // Alloc and Release for every key. If it throws, nothing is added to the pool.
                if (!_pool.TryGetValue(key, out storedRef))
                {
                    storedRef = new RefcountedObject
                    {
                        refcount = 1,
                        value = _constructor(key)
                    };
                    _pool.Add(key, storedRef);
                }
                else
                {
                    storedRef.refcount++;
                }
                // The release callback captures the key rather than storedRef, so it finds the
                // current entry when it runs.
                return new PooledObject<TValue>(storedRef.value, () => Release(key));
            }
        }

        private void Release(TKey key)
        {
            lock (this)
            {
                RefcountedObject storedRef;

                // After Dispose has cleared the pool, a late release finds no entry and does
                // nothing.
                if (_pool.TryGetValue(key, out storedRef))
                {
                    storedRef.refcount--;
                    if (storedRef.refcount == 0)
                    {
                        // The entry is removed before its value is disposed, so a later Alloc for
                        // the same key builds a new value.
                        _pool.Remove(key);
                        storedRef.value.Dispose();
                    }
                }
            }
        }

        private class RefcountedObject
        {
            public TValue value;
            public int refcount;
        }
    }
}
