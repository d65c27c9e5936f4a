/*
 * Names the two sample formats audio can be rendered to: signed 16-bit or 32-bit float.
 */
namespace AnimateItMobile.Droid.Audio
{
    public enum AudioRenderOutput { Signed16, Float32 };
}
