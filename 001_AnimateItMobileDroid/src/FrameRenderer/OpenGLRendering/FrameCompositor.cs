namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    using System;
    using System.Linq;

    using Android.Opengl;

    using global::Android.Graphics;

    using AnimateItMobile.Core;
    using AnimateItMobile.Core.Util;
    using AnimateItMobile.Droid.FrameRenderer.GreenScreen;
    using AnimateItMobile.Droid.FrameRenderer.Shaders;

    /// <summary>
    /// Composes a frame. Each layer with non-zero opacity is drawn into its own offscreen buffer,
    /// and that buffer is blended onto the target at the layer's opacity. A watermark goes on top.
    /// Every call needs a current GL context.
    /// </summary>
    public class FrameCompositor : IDisposable
    {
        private TexturedShader textured;
        private TexturedShader texturedExternal;
        private GreenScreenShader greenScreenExternal;
        private GreenScreenShader greenScreenTexture;
        private ITexturedGeometry unitSquare;

        private FBOStack _fboStack;

        public FrameCompositor()
        {
            this.unitSquare = new UnitSquareGeometry();
            this.textured = new TexturedShader(false);
            this.texturedExternal = new TexturedShader(true);
            this.greenScreenExternal = new GreenScreenShader(externalTexture: true);
            this.greenScreenTexture = new GreenScreenShader(externalTexture: false);

            // 100x100 is only a starting value. RenderFrame replaces it before drawing anything.
            _fboStack = new FBOStack(new Rectangle(0, 0, 100, 100));
        }

        /// <summary>
        /// Releases only the shaders. The unit square holds no GL objects.
        /// </summary>
        public void Dispose()
        {
            this.textured.Dispose();
            this.texturedExternal.Dispose();
            this.greenScreenExternal.Dispose();
            this.greenScreenTexture.Dispose();
        }

        /// <summary>
        /// Composites (a part of) the frame described by the descriptor given the surface size.
        /// 
        /// The destination FBO (most likely going to be 0) needs to bound BEFORE calling this function.
        /// </summary>
        /// <param name="surfaceWidth">Width of surface in pixels; the viewport is set by this function</param>
        /// <param name="surfaceHeight">Height of surface in pixels; the viewport is set by this function</param>
        /// <param name="targetAspectX">A target aspect ratio to render a sub-portion of the frame</param>
        /// <param name="targetAspectY">A target aspect ratio to render a sub-portion of the frame</param>
        public void RenderFrame(FrameDescriptor descriptor, int surfaceWidth, int surfaceHeight, int targetAspectX, int targetAspectY, bool flipVertical = false)
        {
            // The whole surface is cleared first, so the bars outside the cropped area come out
            // black.
            _fboStack.SetActiveViewport(new Rectangle(0, 0, surfaceWidth, surfaceHeight));
            GLES20.GlClearColor(0f, 0f, 0f, 1f);
            GLES20.GlClear(GLES20.GlColorBufferBit | GLES20.GlDepthBufferBit);

            // The largest rectangle with the target aspect that fits inside the surface. All layer
            // drawing happens inside it.
            Rectangle cropped = RatioMath.CropToAspect(surfaceWidth, surfaceHeight, targetAspectX, targetAspectY);
            var size = new SizeInt(cropped.Width, cropped.Height);
            _fboStack.SetActiveViewport(cropped);

            GLES20.GlEnable(GLES20.GlBlend);
            // Standard alpha blending. Layers combine by their opacity in order, and the buffer's
            // alpha is affected too.
            GLES20.GlBlendFunc(GLES20.GlSrcAlpha, GLES20.GlOneMinusSrcAlpha);

            // With no descriptor the surface is left black, but blend state and viewport are still
            // set.
            if (descriptor == null)
            {
                return;
            }

            // only layers with non-zero opacity
            var layers = descriptor.Layers.Where(x => x.Opacity != 0f).ToArray();

            //draw every layer in FBOs
            foreach (var layer in layers)
            {
                // Each layer gets its own buffer the size of the crop. Layer transforms therefore
                // work in full clip space and the cropped rectangle is never skipped.
                var newFBO = _fboStack.PushNewFBO(cropped.Width, cropped.Height);
                // The new buffer's memory is undefined, so it starts fully transparent.
                GLES20.GlClearColor(0f, 0f, 0f, 0f);
                GLES20.GlClear(GLES20.GlColorBufferBit);

                try
                {
                    // A layer's Y flip is the inverse of flipVertical. Offscreen buffer rows run
                    // in the opposite direction to Bitmap rows, and this passes an extra flip down
                    // to correct for that.
                    if (layer is FrameCameraLayer)
                    {
                        RenderCameraLayer((FrameCameraLayer)layer, !flipVertical, size);
                    }
                    else if (layer is FrameStoredLayer)
                    {
                        RenderStoredLayer((FrameStoredLayer)layer, !flipVertical, size);
                    }
                    else
                    {
                        throw new System.InvalidOperationException("Unsupported layer type " + layer.GetType());
                    }
                }
                finally
                {
                    // This runs even when a layer throws. The layer is still composited and the
                    // buffer is freed, and the stack stays balanced. After a throw the composited
                    // buffer may hold partly drawn content.
                    _fboStack.PopFBO();

                    // draw frame on master FBO using Layer's level alpha
                    textured.Draw(unitSquare, newFBO.colorTexture, GLES20.GlTexture2d, Shaders.Matrix4.Identity, layer.Opacity);

                    // delete newFBO
                    newFBO.DeleteAll();
                }
            }

            if (!String.IsNullOrEmpty(descriptor.WatermarkText))
            {
                var bmp = TextRenderer.TextToBitmap(
                        /* text */ descriptor.WatermarkText,
                        26,
                        Color.White);

                int textureId = TextureBuilder.CreateTextureFromBitmap(bmp);

                // For example, a 16:9 target gives destAspect 1.78.
                float destAspect = (float)targetAspectX / targetAspectY;

                float wmHeightScreen = .05f;
                // The height is 5% of the half-range. Width is set so the text keeps its bitmap
                // aspect once it is stretched across the target. For example, a 200x40 bitmap in
                // 16:9 gives sx = 0.05/40*200/1.78 ≈ 0.14.
                float sx = wmHeightScreen / bmp.Height * bmp.Width / destAspect;
                float sy = wmHeightScreen;

                // Moves the quad's centre to -0.95, so its bottom edge sits at the bottom of the
                // crop (clip y -1). The x offset is zero, so it is centred horizontally.
                float ty = -1 /* full top */ + wmHeightScreen /* move by 5% of display height */;

                var transform = new Matrix4(new float[]
                {
                    sx,  0f,  0f,  0f,
                    0f,  sy,  0f,  0f,
                    0f,  0f,  1f,  0f,
                    0f,  ty,  0f,  1f,
                });

                textured.Draw(unitSquare, textureId, GLES20.GlTexture2d, transform, 1);
                TextureBuilder.DeleteTexture(textureId);

                bmp.Recycle();
            }
        }

        /// <summary>
        /// Returns how much of the viewport, as a fraction on each axis, the scaled image covers.
        /// For example, a 1.0 result on one axis plus a value above 1 on the other means the image
        /// is cropped on that axis.
        /// </summary>
        private static Tuple<float, float> ScaleForImage(SizeInt imageSize, SizeInt viewportSize)
        {
            Tuple<int, int> scaledImageSize = RatioMath.ScaleToFill(viewportSize.Width, viewportSize.Height, imageSize.Width, imageSize.Height);

            float scaleX = ((float)scaledImageSize.Item1) / viewportSize.Width;
            float scaleY = ((float)scaledImageSize.Item2) / viewportSize.Height;
            return Tuple.Create(scaleX, scaleY);
        }

        private void RenderCameraLayer(FrameCameraLayer layer, bool extraFlip, SizeInt viewportSize)
        {
            // Calculate the scale at which to correctly draw the camera layer
            Tuple<float, float> scale = ScaleForImage(layer.TextureSize, viewportSize);

            var xform = TransformHelpers.GetLayerFlip(layer.DisplayTransform, extraFlip, scale.Item1, scale.Item2);

            // With keying on, the background is drawn first and the keyed camera image is blended
            // over it. Reversing the order hides the background.
            if (layer.ChromaConfig.Enabled)
            {
                // Use a clear color as the background if no image is provided
                if (layer.BackgroundImage == null)
                {
                    // With no background image, the removed areas show black.
                    GLES20.GlClearColor(0, 0, 0, 1);
                    GLES20.GlClear(GLES20.GlColorBufferBit);
                }
                else
                {
                    // Calculate the scale at which to correctly draw the background image
                    Tuple<float, float> backScale = ScaleForImage(
                        new SizeInt(layer.BackgroundImage.Width, layer.BackgroundImage.Height),
                        viewportSize);

                    var backXform = TransformHelpers.GetLayerFlip(layer.DisplayTransform, extraFlip, backScale.Item1, backScale.Item2);

                    int textureId = TextureBuilder.CreateTextureFromBitmap(layer.BackgroundImage);

                    textured.Draw(unitSquare, textureId, GLES20.GlTexture2d, backXform, 1);

                    TextureBuilder.DeleteTexture(textureId);
                }

                var keyConfig = layer.ChromaConfig;
                // The camera texture is an external OES texture, so it must use the
                // external-sampler shader.
                greenScreenExternal.Draw(unitSquare, layer.TextureId, GLES11Ext.GlTextureExternalOes, xform, keyConfig);
            }
            else
            {
                texturedExternal.Draw(unitSquare, layer.TextureId, GLES11Ext.GlTextureExternalOes, xform, alpha: 1f);
            }
        }

        private void RenderStoredLayer(FrameStoredLayer layer, bool extraFlip, SizeInt viewportSize)
        {
            // A layer with no image leaves its buffer clear, so it adds nothing to the frame.
            if (layer.FrameImage == null || layer.FrameImage.AndroidBmp == null)
            {
                return;
            }

            Bitmap bmp = layer.FrameImage.AndroidBmp;

            // Calculate the scale at which to correctly draw the frame image
            Tuple<float, float> scale = ScaleForImage(new SizeInt(bmp.Width, bmp.Height), viewportSize);

            var xform = TransformHelpers.GetLayerFlip(layer.DisplayTransform, extraFlip, scale.Item1, scale.Item2);

            // Uploaded every frame and deleted at the end of this method.
            int textureId = TextureBuilder.CreateTextureFromBitmap(bmp);

            if (layer.ChromaConfig.Enabled)
            {
                // Use a clear color as the background if no image is provided
                if (layer.BackgroundImage == null)
                {
                    GLES20.GlClearColor(0, 0, 0, 1);
                    GLES20.GlClear(GLES20.GlColorBufferBit);
                }
                else
                {
                    Bitmap backImage = layer.BackgroundImage;

                    // Calculate the scale at which to correctly draw the background image
                    Tuple<float, float> backScale = ScaleForImage(new SizeInt(backImage.Width, backImage.Height), viewportSize);

                    var backXform = TransformHelpers.GetLayerFlip(layer.DisplayTransform, extraFlip, backScale.Item1, backScale.Item2);

                    int backTexture = TextureBuilder.CreateTextureFromBitmap(backImage);

                    textured.Draw(unitSquare, backTexture, GLES20.GlTexture2d, backXform, 1);

                    TextureBuilder.DeleteTexture(backTexture);
                }
                
                var keyConfig = layer.ChromaConfig;
                greenScreenTexture.Draw(unitSquare, textureId, GLES20.GlTexture2d, xform, keyConfig);
            }
            else
            {
                textured.Draw(unitSquare, textureId, GLES20.GlTexture2d, xform, 1f);
            }

            TextureBuilder.DeleteTexture(textureId);
        }
    }
}
