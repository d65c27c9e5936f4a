/*
 * Compiles a vertex and a fragment shader, links them into a program and owns all three GL objects
 * through handles. When a compile or link fails, the failing object is deleted and an
 * ApplicationException carrying GL's info log is thrown. AttribLocation and UniformLocation query
 * the linked program by name, and Dispose deletes the program and then both shaders.
 */
namespace AnimateItMobile.Droid.FrameRenderer
{
    using System;

    using Android.Opengl;

    public class ShaderProgram : IDisposable
    {
        public int ProgramId
        {
            get
            {
                return _program.Id;
            }
        }

        private ShaderHandle _vertexShader;
        private ShaderHandle _fragmentShader;

        private ProgramHandle _program;

        public ShaderProgram(string vsCode, string fsCode)
        {
            _vertexShader = LoadShader(GLES20.GlVertexShader, vsCode);
            _fragmentShader = LoadShader(GLES20.GlFragmentShader, fsCode);
            // Both shaders must compile before linking; the handles convert implicitly to int for
            // ConstructProgram.
            _program = ConstructProgram(_vertexShader, _fragmentShader);
        }

        public void Dispose()
        {
            // Deleting the program first detaches its shaders, so the shader deletions after it
            // take effect immediately rather than waiting on the attachment.
            _program.Dispose();
            _vertexShader.Dispose();
            _fragmentShader.Dispose();
        }

        public int AttribLocation(string name)
        {
            return GLES20.GlGetAttribLocation(ProgramId, name);
        }

        public int UniformLocation(string name)
        {
            return GLES20.GlGetUniformLocation(ProgramId, name);
        }

        #region Static Helpers

        private static ProgramHandle ConstructProgram(int vertexShader, int fragmentShader)
        {
            var program = new ProgramHandle(GLES20.GlCreateProgram());
            GLES20.GlAttachShader(program, vertexShader);
            GLES20.GlAttachShader(program, fragmentShader);
            // Handles pass implicitly as ints, which reads Id.
            GLES20.GlLinkProgram(program);

            var linkStatus = new int[1];
            GLES20.GlGetProgramiv(program, GLES20.GlLinkStatus, linkStatus, 0);
            // A status of 0 means the link failed; the info log explains why.
            if (linkStatus[0] == 0)
            {
                string info = GLES20.GlGetProgramInfoLog(program);
                // Deletes the failed program before throwing so it is not held until finalization.
                program.Dispose();
                throw new ApplicationException(info);
            }
            else
            {
                return program;
            }
        }

        private static ShaderHandle LoadShader(int type, string shaderCode)
        {
            var shader = new ShaderHandle(GLES20.GlCreateShader(type));

            GLES20.GlShaderSource(shader, shaderCode);
            GLES20.GlCompileShader(shader);

            var compileStatus = new int[1];
            GLES20.GlGetShaderiv(shader, GLES20.GlCompileStatus, compileStatus, 0);
            // A status of 0 means the compile failed, and the shader's info log holds the compiler
            // messages.
            if (compileStatus[0] == 0)
            {
                string info = GLES20.GlGetShaderInfoLog(shader);
                shader.Dispose();
                throw new ApplicationException(info);
            }
            else
            {
                return shader;
            }
        }

        #endregion
    }
}
