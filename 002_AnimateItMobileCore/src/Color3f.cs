namespace AnimateItMobile.Core
{
    /// <summary>
    /// An RGB colour with each channel from 0 to 1.
    /// </summary>
    public struct Color3f
    {
        public float R { get; private set; }
        public float G { get; private set; }
        public float B { get; private set; }

        public Color3f(float r, float g, float b)
            : this()
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// The channels scaled to 0 to 255 and rounded, in R, G, B order.
        /// </summary>
        public byte[] AsBytesRGB()
        {
            return new[] { ToByte(R), ToByte(G), ToByte(B) };
        }

        private static byte ToByte(float value)
        {
            return (byte)System.Math.Round(value * 255.0f);
        }
    }
}
