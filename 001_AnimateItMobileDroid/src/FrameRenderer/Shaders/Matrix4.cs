namespace AnimateItMobile.Droid.FrameRenderer.Shaders
{

    /// <summary>
    /// A column-major 4x4 transform matrix that can be directly brute-casted to float[16] for OpenGL.
    /// </summary>
    public class Matrix4
    {
        private readonly float[] values;

        /// <summary>
        /// Keeps the array passed in without copying it. Changing that array later changes the
        /// matrix.
        /// </summary>
        public Matrix4(float[] values)
        {
            this.values = values;
        }

        public float[] Values
        {
            get
            {
                return this.values;
            }
        }

        /// <summary>
        /// The array is shared by every user. Writing into Identity.Values would change every later
        /// draw that uses it.
        /// </summary>
        public static readonly Matrix4 Identity = new Matrix4(new float[]
            {
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1
            });
    }
}
