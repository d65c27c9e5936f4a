using System;

namespace AnimateItMobile.Core.DataLayer
{
    /// <summary>
    /// Represents an TValue that was borrowed from a pool, i.e. a reference to some TValue that belongs to some other structure. Dispose this
    /// when you're done with it to allow the pool to free this object from memory.
    /// </summary>
    public class PooledObject<TValue> : IDisposable
    {
        private readonly Action _onDisposed;
        private readonly TValue _value;

        /// <summary>
        /// Reading Value or calling Dispose again after disposal throws, so each handle releases
        /// its reference once.
        /// </summary>
        private bool isDisposed = false;

        public TValue Value
        {
            get
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException("this");
                }
                return _value;
            }
        }

        public PooledObject(TValue value, Action onDisposed)
        {
            _value = value;
            _onDisposed = onDisposed;
        }

        public void Dispose()
        {
            // Disposing twice throws instead of doing nothing, unlike most IDisposable types.
            if (isDisposed)
            {
                throw new ObjectDisposedException("this");
            }

            isDisposed = true;
            _onDisposed();
        }
    }
}
