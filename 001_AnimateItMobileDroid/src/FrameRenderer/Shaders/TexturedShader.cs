/*
 * Draws a textured quad with a uniform opacity. The constructor loads both shader sources from
 * embedded resources, chooses the sampler type by replacing a placeholder, builds the program and
 * caches attribute and uniform locations. Draw makes the program current, binds the texture on
 * unit 0, uploads the matrix and alpha, feeds position and texture-coordinate buffers from the
 * geometry, issues one indexed draw and disables the attributes. After Dispose, Draw returns
 * without any GL call.
 */
namespace AnimateItMobile.Droid.FrameRenderer.Shaders
{
    using System;
    using System.IO;
    using System.Reflection;

    using Android.Opengl;

    public class TexturedShader : IDisposable
    {
        private const string Namespace = "AnimateItMobile.Droid.FrameRenderer.Shaders.";

        /// <summary>
        /// Shares the vertex shader resource with GreenScreenShader but uses its own fragment
        /// shader.
        /// </summary>
        private const string VertexShaderPath = Namespace + "Textured.vsh";
        private const string FragmentShaderPath = Namespace + "Textured.fsh";

        private const string Sampler2D = "sampler2D";
        private const string SamplerExternal = "samplerExternalOES";

        /// <summary>
        /// Replaced in the fragment text before compiling, so one source serves both texture kinds.
        /// </summary>
        private const string SamplerPlaceholder = "SAMPLER_TYPE";

        private readonly ShaderProgram _program;
        private int _positionHandle;
        private int _samplerHandle;
        private int _textureCoordHandle;
        private int _alphaHandle;
        private int _modelViewHandle;

        /// <summary>
        /// Set by Dispose and checked by Draw, so a draw after disposal does nothing.
        /// </summary>
        private bool isDisposed;

        public TexturedShader(bool externalTexture)
        {
            string vertexShader = ReadStringResource(VertexShaderPath);
            string fragShader = ReadStringResource(FragmentShaderPath);

            // External OES textures, used for camera frames, need samplerExternalOES; everything
            // else uses sampler2D.
            string samplerType = externalTexture ? SamplerExternal : Sampler2D;
            fragShader = fragShader.Replace(SamplerPlaceholder, samplerType);

            _program = new ShaderProgram(vertexShader, fragShader);

            _positionHandle = _program.AttribLocation("position");
            _textureCoordHandle = _program.AttribLocation("inputTextureCoordinate");

            _samplerHandle = _program.UniformLocation("s_texture");
            // The alpha uniform carries the opacity passed to Draw, such as a layer's opacity or 1
            // for fully opaque.
            _alphaHandle = _program.UniformLocation("alpha");
            _modelViewHandle = _program.UniformLocation("modelView");
        }

        public void Dispose()
        {
            _program.Dispose();
            // The program is deleted before the flag is set; a second Dispose calls Dispose on the
            // program again.
            isDisposed = true;
        }

        /// <summary>
        /// Draw a texture.
        /// </summary>
        /// <param name="textureId">Texture ID to draw with</param>
        /// <param name="modelView">Model-view matrix</param>
        public void Draw(ITexturedGeometry geometry, int textureId, int textureTarget, Matrix4 modelView, float alpha)
        {
            // Returns silently instead of touching a deleted program.
            if (isDisposed)
            {
                return;
            }

            GLES20.GlUseProgram(_program.ProgramId);

            // Set texture sampler
            GLES20.GlActiveTexture(GLES20.GlTexture0);
            // Binds on unit 0, which a sampler uniform left at its default of 0 reads.
            GLES20.GlBindTexture(textureTarget, textureId);

            // Apply matrix
            GLES20.GlUniformMatrix4fv(_modelViewHandle, 1, false, modelView.Values, 0);
            // Written while the program is current, since uniform calls target the current
            // program.
            GLES20.GlUniform1f(_alphaHandle, alpha);

            BindVertexAttrib(_positionHandle, geometry.Vertices);
            BindVertexAttrib(_textureCoordHandle, geometry.TexCoords);

            DrawElements(geometry.DrawList);

            // Disabling the arrays keeps these client-buffer pointers from carrying over into the
            // next draw.
            GLES20.GlDisableVertexAttribArray(_positionHandle);
            GLES20.GlDisableVertexAttribArray(_textureCoordHandle);
        }

        #region GL utility functions

        private static void BindVertexAttrib(int handle, VertexAttribBuffer buffer)
        {
            GLES20.GlEnableVertexAttribArray(handle);
            // Components are not normalized; GL reads the client buffer during the draw call.
            GLES20.GlVertexAttribPointer(handle, buffer.ElementSize, buffer.Type, false, buffer.Stride, buffer.DataBuffer);
        }

        private static void DrawElements(DrawListBuffer drawList)
        {
            // Count is the index count, for example 6 for two triangles.
            GLES20.GlDrawElements(drawList.DrawMode, drawList.Count, drawList.Type, drawList.DataBuffer);
        }

        #endregion

        #region IO

        private static string ReadStringResource(string path)
        {
            // A name that is not embedded gives a null stream, and the StreamReader constructor
            // then throws.
            using (Stream shaderStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                using (var reader = new StreamReader(shaderStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        #endregion
    }
}
