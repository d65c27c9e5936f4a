/*
 * Wraps an integer GL object name so it is deleted exactly once, by Dispose or else by the
 * finalizer, with each subclass choosing the GL delete call. Implicit conversions let a handle be
 * passed wherever GLES20 expects an int, and let a raw int become an owning handle.
 */
namespace AnimateItMobile.Droid.FrameRenderer
{
    using System;

    using Android.Opengl;

    /// <summary>
    /// GL doesn't provide the full type safety of something like a C# handle object, so this at least helps somewhat.
    /// </summary>
    public abstract class SafeGLHandle : IDisposable
    {
        private bool isDisposed;

        private int _id;

        public int Id
        {
            get
            {
                if (this.isDisposed)
                {
                    // Reading Id after deletion throws, so a deleted GL name cannot be handed back
                    // to GL.
                    throw new ObjectDisposedException(this.ToString());
                }

                return _id;
            }
        }

        public SafeGLHandle(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~SafeGLHandle()
        {
            this.DestroyHandleIfNeeded();
        }

        public void Dispose()
        {
            this.DestroyHandleIfNeeded();
            GC.SuppressFinalize(this);
        }

        private void DestroyHandleIfNeeded()
        {
            if (!this.isDisposed)
            {
                // The flag is set before deleting, so repeated calls delete only once.
                this.isDisposed = true;

                this.DestroyHandle(_id);

                // The stored name is overwritten after deletion.
                _id = int.MinValue;
            }
        }

        protected abstract void DestroyHandle(int id);

        /// <summary>
        /// Goes through Id, so converting a disposed handle throws ObjectDisposedException, and a
        /// null handle throws NullReferenceException.
        /// </summary>
        public static implicit operator int(SafeGLHandle handle)
        {
            return handle.Id;
        }
    }

    public class ShaderHandle : SafeGLHandle
    {
        public ShaderHandle(int id)
            : base(id)
        {
        }

        protected override void DestroyHandle(int id)
        {
            GLES20.GlDeleteShader(id);
        }

        /// <summary>
        /// The new handle owns the name; disposing or finalizing it deletes that GL shader.
        /// </summary>
        public static implicit operator ShaderHandle(int id)
        {
            return new ShaderHandle(id);
        }
    }

    public class ProgramHandle : SafeGLHandle
    {
        public ProgramHandle(int id)
            : base(id)
        {
        }

        protected override void DestroyHandle(int id)
        {
            GLES20.GlDeleteProgram(id);
        }

        public static implicit operator ProgramHandle(int id)
        {
            return new ProgramHandle(id);
        }
    }
}
