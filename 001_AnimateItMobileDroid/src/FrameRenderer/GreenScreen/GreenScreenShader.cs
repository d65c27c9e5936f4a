/*
 * Draws a textured quad through a chroma-key fragment shader. The constructor reads the vertex and
 * fragment shader text from embedded resources, puts the chosen sampler type into the fragment
 * text, compiles and links it, and looks up every attribute and uniform location once. Each Draw
 * then makes the program current, binds the texture on unit 0, and uploads the matrix, key color
 * and two tolerances. It points the position and texture-coordinate attributes at the geometry's
 * client buffers, issues one indexed draw, and disables the attributes again. Dispose deletes the
 * program, after which the location fields no longer refer to anything.
 */
namespace AnimateItMobile.Droid.FrameRenderer.GreenScreen
{
    using System;
    using System.IO;
    using System.Reflection;

    using Android.Opengl;

    using AnimateItMobile.Core;
    using AnimateItMobile.Droid.FrameRenderer.Shaders;

    public class GreenScreenShader : IDisposable
    {
        /// <summary>
        /// Resource names are namespace-qualified manifest names; the vertex shader resource is the
        /// same one TexturedShader loads.
        /// </summary>
        private const string Namespace = "AnimateItMobile.Droid.FrameRenderer.Shaders.";

        private const string VertexShaderPath = Namespace + "Textured.vsh";
        private const string FragmentShaderPath = Namespace + "GreenScreenFragment.fsh";

        private const string Sampler2D = "sampler2D";
        private const string SamplerExternal = "samplerExternalOES";

        /// <summary>
        /// The fragment source contains this token, so one resource can be compiled for either a 2D
        /// texture or an external OES texture.
        /// </summary>
        private const string SamplerPlaceholder = "SAMPLER_TYPE";

        private readonly ShaderProgram _program;
        private int _positionHandle;
        private int _samplerHandle;
        private int _textureCoordHandle;
        private int _modelViewHandle;
        private int _keyColorHandle;
        private int _colorToleranceHandle;
        private int _greyToleranceHandle;

        public GreenScreenShader(bool externalTexture)
        {
            string vertexShader = ReadStringResource(VertexShaderPath);
            string fragShader = ReadStringResource(FragmentShaderPath);

            // Camera frames arrive on the external OES target, which can only be sampled through
            // samplerExternalOES; ordinary bitmaps use sampler2D.
            string samplerType = externalTexture ? SamplerExternal : Sampler2D;
            fragShader = fragShader.Replace(SamplerPlaceholder, samplerType);

            _program = new ShaderProgram(vertexShader, fragShader);

            // GlGetAttribLocation returns -1 when the name is not an active attribute of the
            // linked program.
            _positionHandle = _program.AttribLocation("position");
            _textureCoordHandle = _program.AttribLocation("inputTextureCoordinate");

            _samplerHandle = _program.UniformLocation("s_texture");
            _modelViewHandle = _program.UniformLocation("modelView");
            _keyColorHandle = _program.UniformLocation("keyColorRgb");
            // The config's ColorTolerance feeds the uniform named foregroundLimit, and
            // GreyTolerance feeds backingLimit.
            _colorToleranceHandle = _program.UniformLocation("foregroundLimit");
            _greyToleranceHandle = _program.UniformLocation("backingLimit");
        }

        public void Dispose()
        {
            _program.Dispose();
        }

        /// <summary>
        /// Draw a texture.
        /// </summary>
        /// <param name="textureId">Texture ID to draw with</param>
        /// <param name="modelView">Model-view matrix</param>
        public void Draw(ITexturedGeometry geometry, int textureId, int textureTarget, AnimateItMobile.Droid.FrameRenderer.Shaders.Matrix4 modelView, ChromaKeyConfig keyConfig)
        {
            // The program must be current first, because GlUniform calls write into the current
            // program.
            GLES20.GlUseProgram(_program.ProgramId);

            // Set texture sampler
            GLES20.GlActiveTexture(GLES20.GlTexture0);
            // Unit 0 is made active before binding; a sampler uniform left at its default value of
            // 0 reads from this unit.
            GLES20.GlBindTexture(textureTarget, textureId);

            // Set up color transform uniforms
            GLES20.GlUniformMatrix4fv(_modelViewHandle, 1, false, modelView.Values, 0);
            Color3f specifiedColor = keyConfig.KeyColor;
            GLES20.GlUniform3f(_keyColorHandle, specifiedColor.R, specifiedColor.G, specifiedColor.B);
            // Both tolerances are cast to float because GlUniform1f takes single precision.
            GLES20.GlUniform1f(_colorToleranceHandle, (float)keyConfig.ColorTolerance);
            GLES20.GlUniform1f(_greyToleranceHandle, (float)keyConfig.GreyTolerance);

            BindVertexAttrib(_positionHandle, geometry.Vertices);
            BindVertexAttrib(_textureCoordHandle, geometry.TexCoords);

            DrawElements(geometry.DrawList);

            // Leaving both arrays disabled means the next draw, possibly with another program,
            // does not inherit these client-buffer pointers.
            GLES20.GlDisableVertexAttribArray(_positionHandle);
            GLES20.GlDisableVertexAttribArray(_textureCoordHandle);
        }

        #region GL utility functions

        private static void BindVertexAttrib(int handle, VertexAttribBuffer buffer)
        {
            GLES20.GlEnableVertexAttribArray(handle);
            // Components are not normalized. The buffer is client memory and GL reads it during
            // the draw, so it must stay alive until then.
            GLES20.GlVertexAttribPointer(handle, buffer.ElementSize, buffer.Type, false, buffer.Stride, buffer.DataBuffer);
        }

        private static void DrawElements(DrawListBuffer drawList)
        {
            // Count is the number of indices, not triangles; a two-triangle quad uses 6.
            GLES20.GlDrawElements(drawList.DrawMode, drawList.Count, drawList.Type, drawList.DataBuffer);
        }

        #endregion

        #region IO

        private static string ReadStringResource(string path)
        {
            // If the name is not embedded, the stream is null and the StreamReader constructor
            // throws.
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
