/*
 * Tracks nested framebuffer bindings, each with the viewport to restore. The bottom entry stands
 * for framebuffer 0 with the initial viewport and cannot be popped. PushNewFBO creates a
 * texture-backed framebuffer of the given size, binds it, sets a full-size viewport and records
 * it. PopFBO drops the top entry and rebinds the previous framebuffer and its viewport. The stack
 * never deletes GL objects; the caller owns the returned FBOInfo and deletes it after popping.
 * Pushes and pops must pair, or later pops restore the wrong target.
 */
namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    using System.Collections.Generic;

    using Android.Opengl;

    using AnimateItMobile.Core;
    using AnimateItMobile.Core.Util;

    public class FBOStack
    {
        private List<FBOState> _fboStack = new List<FBOState>();

        public FBOStack(Rectangle initialViewport)
        {
            // Assumes framebuffer 0 is bound when the stack is made.
            _fboStack.Add(new FBOState { FrameBufferId = 0, Viewport = initialViewport });
        }

        public FBOInfo PushNewFBO(int width, int height)
        {
            int stackSize = _fboStack.Count;
            // Checking first reports errors left by earlier calls under this label instead of
            // blaming a later step.
            GLErrors.ThrowIfError("PushNewFBOStart ss=" + stackSize);

            int framebufferId = GenFramebuffer();
            GLErrors.ThrowIfError("GenFramebuffer ss=" + stackSize);

            int colorTextureId = GenTexture();
            GLErrors.ThrowIfError("FBOGenTexture ss=" + stackSize);

            GLES20.GlBindTexture(GLES20.GlTexture2d, colorTextureId);
            // A null data pointer allocates RGBA storage without uploading anything, so the
            // contents start undefined.
            GLES20.GlTexImage2D(GLES20.GlTexture2d, 0, GLES20.GlRgba, width, height, 0, GLES20.GlRgba, GLES20.GlUnsignedByte, (Java.Nio.Buffer)null);
            // Nearest filtering and edge clamping keep the texture complete without mipmaps, which
            // GLES2 requires for sizes that are not powers of two.
            GLES20.GlTexParameterf(GLES20.GlTexture2d, GLES20.GlTextureMinFilter, GLES20.GlNearest);
            GLES20.GlTexParameterf(GLES20.GlTexture2d, GLES20.GlTextureMagFilter, GLES20.GlNearest);
            GLES20.GlTexParameteri(GLES20.GlTexture2d, GLES20.GlTextureWrapS, GLES20.GlClampToEdge);
            GLES20.GlTexParameteri(GLES20.GlTexture2d, GLES20.GlTextureWrapT, GLES20.GlClampToEdge);
            GLErrors.ThrowIfError("FBOTextureSetup ss=" + stackSize);

            GLES20.GlBindTexture(GLES20.GlTexture2d, 0);
            GLES20.GlBindFramebuffer(GLES20.GlFramebuffer, framebufferId);
            GLES20.GlFramebufferTexture2D(GLES20.GlFramebuffer, GLES20.GlColorAttachment0, GLES20.GlTexture2d, colorTextureId, 0);
            GLErrors.ThrowIfError("FBOSetup ss=" + stackSize);

            // Even after a clean error check, an incomplete attachment setup is reported through
            // the status code.
            int status = GLES20.GlCheckFramebufferStatus(GLES20.GlFramebuffer);
            if (status != GLES20.GlFramebufferComplete)
            {
                GLErrors.ThrowIfError("FBONotComplete ss=" + stackSize);
                throw new System.InvalidOperationException("Error setting up frame buffer object: " + status);
            }
            
            // The viewport covers the whole new buffer; a 640x360 push records (0, 0, 640, 360).
            GLES20.GlViewport(0, 0, width, height);
            _fboStack.Add(new FBOState { FrameBufferId = framebufferId, Viewport = new Rectangle(0, 0, width, height) });

            return new FBOInfo { frameBuffer = framebufferId, colorTexture = colorTextureId };
        }

        public void PopFBO()
        {
            // A count of 1 means only the default entry remains.
            if (_fboStack.Count == 1)
            {
                throw new System.InvalidOperationException("Cannot pop the last (default) FBO");
            }

            _fboStack.RemoveAt(_fboStack.Count - 1); // remove top item

            // After removal, the new top entry is rebound; the popped framebuffer still exists
            // until its FBOInfo is deleted.
            var lastFbo = _fboStack[_fboStack.Count - 1];
            GLES20.GlBindFramebuffer(GLES20.GlFramebuffer, lastFbo.FrameBufferId);

            Rectangle lastViewport = lastFbo.Viewport;
            GLES20.GlViewport(lastViewport.X, lastViewport.Y, lastViewport.Width, lastViewport.Height);
        }

        public void SetActiveViewport(Rectangle viewport)
        {
            // FBOState is a class, so this writes into the stored entry, and a later pop back to
            // this level restores the new viewport.
            _fboStack[_fboStack.Count - 1].Viewport = viewport;
            GLES20.GlViewport(viewport.X, viewport.Y, viewport.Width, viewport.Height);
        }

        #region GL Utility Functions

        /// <summary>
        /// Each helper asks GL for exactly one new name.
        /// </summary>
        private int GenFramebuffer()
        {
            var result = new int[1];
            GLES20.GlGenFramebuffers(1, result, 0);
            return result[0];
        }

        private int GenTexture()
        {
            var result = new int[1];
            GLES20.GlGenTextures(1, result, 0);
            return result[0];
        }

        #endregion

        private class FBOState
        {
            public int FrameBufferId;
            public Rectangle Viewport;
        }
    }
}
