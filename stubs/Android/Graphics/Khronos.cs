// Stand-in for Javax.Microedition.Khronos (IGL10, EGLConfig): what GLSurfaceView hands to its renderer.
using Android.Runtime;

namespace Javax.Microedition.Khronos.Opengles
{
	public interface IGL : IJavaObject
	{
	}

	public interface IGL10 : IGL
	{
	}

	internal sealed class StandInGl10 : Java.Lang.Object, IGL10
	{
	}
}

namespace Javax.Microedition.Khronos.Egl
{
	public abstract class EGLConfig : Java.Lang.Object
	{
	}

	internal sealed class StandInEglConfig : EGLConfig
	{
	}
}
