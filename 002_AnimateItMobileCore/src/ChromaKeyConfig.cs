/*
 * Holds chroma-key settings whose properties only the constructor writes. Each Update method
 * builds a fresh instance that changes one value and copies the other three, so callers must keep
 * the returned object. An update never reaches anyone still holding the old instance.
 */
namespace AnimateItMobile.Core
{
    /// <summary>
    /// Immutable green-screen settings; each Update method returns a changed copy.
    /// </summary>
    public class ChromaKeyConfig
    {
        public bool Enabled { get; private set; }
        public Color3f KeyColor { get; private set; }
        public double ColorTolerance { get; private set; }
        public double GreyTolerance { get; private set; }

        public ChromaKeyConfig(bool enabled, Color3f keyColor, double colorTolerance, double greyTolerance)
        {
            Enabled = enabled;
            KeyColor = keyColor;
            ColorTolerance = colorTolerance;
            GreyTolerance = greyTolerance;
        }

        /// <summary>
        /// Chained calls such as UpdateEnabled(true).UpdateColorTolerance(0.3) build two new
        /// instances and leave this one unchanged.
        /// </summary>
        public ChromaKeyConfig UpdateEnabled(bool enabled)
        {
            return new ChromaKeyConfig(enabled, KeyColor, ColorTolerance, GreyTolerance);
        }

        public ChromaKeyConfig UpdateColor(Color3f keyColor)
        {
            return new ChromaKeyConfig(Enabled, keyColor, ColorTolerance, GreyTolerance);
        }

        public ChromaKeyConfig UpdateColorTolerance(double colorTolerance)
        {
            return new ChromaKeyConfig(Enabled, KeyColor, colorTolerance, GreyTolerance);
        }

        public ChromaKeyConfig UpdateGreyTolerance(double greyTolerance)
        {
            return new ChromaKeyConfig(Enabled, KeyColor, ColorTolerance, greyTolerance);
        }
    }
}
