// Stand-in for Android.Opengl's GLES20, GLES11Ext, GLUtils and GLU: plain GL that hands out ids, accepts shaders and remembers which bitmaps each draw shows.
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Opengl
{
	public class GLES20 : Java.Lang.Object
	{
		public const int GlNoError = 0;
		public const int GlTriangles = 0x0004;
		public const int GlDepthBufferBit = 0x00000100;
		public const int GlColorBufferBit = 0x00004000;
		public const int GlSrcAlpha = 0x0302;
		public const int GlOneMinusSrcAlpha = 0x0303;
		public const int GlBlend = 0x0BE2;
		public const int GlTexture2d = 0x0DE1;
		public const int GlUnsignedByte = 0x1401;
		public const int GlUnsignedShort = 0x1403;
		public const int GlFloat = 0x1406;
		public const int GlRgba = 0x1908;
		public const int GlNearest = 0x2600;
		public const int GlLinear = 0x2601;
		public const int GlTextureMagFilter = 0x2800;
		public const int GlTextureMinFilter = 0x2801;
		public const int GlTextureWrapS = 0x2802;
		public const int GlTextureWrapT = 0x2803;
		public const int GlClampToEdge = 0x812F;
		public const int GlTexture0 = 0x84C0;
		public const int GlFragmentShader = 0x8B30;
		public const int GlVertexShader = 0x8B31;
		public const int GlCompileStatus = 0x8B81;
		public const int GlLinkStatus = 0x8B82;
		public const int GlFramebufferComplete = 0x8CD5;
		public const int GlFramebufferIncompleteMissingAttachment = 0x8CD7;
		public const int GlColorAttachment0 = 0x8CE0;
		public const int GlFramebuffer = 0x8D40;

		static GlContext Gl { get { return GlContext.Current; } }

		/// <summary>
		/// Always reports no error here, unlike GL, which records failed calls for glGetError to
		/// return.
		/// </summary>
		public static int GlGetError() { return GlNoError; }

		// Textures

		public static void GlGenTextures(int n, int[] textures, int offset)
		{
			for (int i = 0; i < n; i++) {
				int id = Gl.NewId();
				Gl.Textures[id] = new GlImage();
				textures[offset + i] = id;
			}
		}

		public static void GlDeleteTextures(int n, int[] textures, int offset)
		{
			for (int i = 0; i < n; i++)
				Gl.DeleteTexture(textures[offset + i]);
		}

		public static void GlActiveTexture(int texture) { Gl.ActiveUnit = texture - GlTexture0; }

		public static void GlBindTexture(int target, int texture) { Gl.BindTexture(target, texture); }

		/// <summary>
		/// Filter and wrap parameters are dropped here, as in GlTexParameteri below, unlike GL,
		/// which keeps them per texture.
		/// </summary>
		public static void GlTexParameterf(int target, int pname, float param) { }

		public static void GlTexParameteri(int target, int pname, int param) { }

		/// <summary>Gives the bound texture storage of its own: it shows nothing until drawn into.</summary>
		public static void GlTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, Java.Nio.Buffer pixels)
		{
			// Size, format and pixels are ignored here, so even non-null pixel data leaves the
			// texture blank, unlike GL, which uploads it.
			var texture = Gl.BoundTexture(Gl.ActiveUnit, target);
			if (texture != null)
				texture.Sources.Clear();
		}

		// Framebuffers

		public static void GlGenFramebuffers(int n, int[] framebuffers, int offset)
		{
			for (int i = 0; i < n; i++) {
				int id = Gl.NewId();
				Gl.Framebuffers[id] = 0;
				framebuffers[offset + i] = id;
			}
		}

		public static void GlDeleteFramebuffers(int n, int[] framebuffers, int offset)
		{
			for (int i = 0; i < n; i++) {
				int id = framebuffers[offset + i];
				Gl.Framebuffers.Remove(id);
				if (Gl.BoundFramebuffer == id)
					Gl.BoundFramebuffer = 0;
			}
		}

		public static void GlBindFramebuffer(int target, int framebuffer)
		{
			if (framebuffer != 0 && !Gl.Framebuffers.ContainsKey(framebuffer))
				Gl.Framebuffers[framebuffer] = 0;
			Gl.BoundFramebuffer = framebuffer;
		}

		public static void GlFramebufferTexture2D(int target, int attachment, int textarget, int texture, int level)
		{
			if (Gl.BoundFramebuffer != 0 && attachment == GlColorAttachment0)
				Gl.Framebuffers[Gl.BoundFramebuffer] = texture;
		}

		public static int GlCheckFramebufferStatus(int target)
		{
			return Gl.Target != null ? GlFramebufferComplete : GlFramebufferIncompleteMissingAttachment;
		}

		// Drawing state

		public static void GlViewport(int x, int y, int width, int height) { }

		/// <summary>
		/// This call, GlViewport, GlEnable and GlBlendFunc keep nothing here, unlike GL, which
		/// stores them as state for later draws.
		/// </summary>
		public static void GlClearColor(float red, float green, float blue, float alpha) { }

		public static void GlEnable(int cap) { }

		public static void GlBlendFunc(int sfactor, int dfactor) { }

		public static void GlClear(int mask)
		{
			var target = Gl.Target;
			if (target != null && (mask & GlColorBufferBit) != 0)
				target.Sources.Clear();
		}

		// Shaders and programs

		public static int GlCreateShader(int type)
		{
			int id = Gl.NewId();
			Gl.Shaders[id] = new KeyValuePair<int, string>(type, "");
			return id;
		}

		public static void GlShaderSource(int shader, string @string)
		{
			KeyValuePair<int, string> old;
			if (Gl.Shaders.TryGetValue(shader, out old))
				Gl.Shaders[shader] = new KeyValuePair<int, string>(old.Key, @string);
		}

		public static void GlCompileShader(int shader) { }

		public static void GlGetShaderiv(int shader, int pname, int[] @params, int offset)
		{
			// Any shader that exists counts as compiled, whatever its source, since
			// GlCompileShader does nothing; GL reports 0 for source that fails to compile.
			if (pname == GlCompileStatus)
				@params[offset] = Gl.Shaders.ContainsKey(shader) ? 1 : 0;
		}

		public static string GlGetShaderInfoLog(int shader) { return ""; }

		public static void GlDeleteShader(int shader) { Gl.Shaders.Remove(shader); }

		public static int GlCreateProgram()
		{
			int id = Gl.NewId();
			Gl.Programs[id] = new GlProgram();
			return id;
		}

		public static void GlAttachShader(int program, int shader)
		{
			GlProgram p;
			if (Gl.Programs.TryGetValue(program, out p))
				p.Shaders.Add(shader);
		}

		public static void GlLinkProgram(int program)
		{
			GlProgram p;
			if (Gl.Programs.TryGetValue(program, out p))
				Gl.Link(p);
		}

		public static void GlGetProgramiv(int program, int pname, int[] @params, int offset)
		{
			// Any existing program counts as linked here; GL reports 0 when linking fails.
			if (pname == GlLinkStatus)
				@params[offset] = Gl.Programs.ContainsKey(program) ? 1 : 0;
		}

		public static string GlGetProgramInfoLog(int program) { return ""; }

		public static void GlDeleteProgram(int program)
		{
			Gl.Programs.Remove(program);
			if (Gl.CurrentProgram == program)
				Gl.CurrentProgram = 0;
		}

		public static void GlUseProgram(int program) { Gl.CurrentProgram = program; }

		public static int GlGetAttribLocation(int program, string name)
		{
			GlProgram p;
			int location;
			return Gl.Programs.TryGetValue(program, out p) && p.Attributes.TryGetValue(name, out location) ? location : -1;
		}

		public static int GlGetUniformLocation(int program, string name)
		{
			GlProgram p;
			int location;
			return Gl.Programs.TryGetValue(program, out p) && p.Uniforms.TryGetValue(name, out location) ? location : -1;
		}

		public static void GlUniform1f(int location, float x) { }

		public static void GlUniform3f(int location, float x, float y, float z) { }

		public static void GlUniformMatrix4fv(int location, int count, bool transpose, float[] value, int offset) { }

		// Vertex data and draw calls

		public static void GlEnableVertexAttribArray(int index) { }

		public static void GlDisableVertexAttribArray(int index) { }

		public static void GlVertexAttribPointer(int indx, int size, int type, bool normalized, int stride, Java.Nio.Buffer ptr) { }

		public static void GlDrawElements(int mode, int count, int type, Java.Nio.Buffer indices) { Gl.Draw(); }
	}

	public class GLES11Ext : Java.Lang.Object
	{
		public const int GlTextureExternalOes = 0x8D65;
	}

	public class GLUtils : Java.Lang.Object
	{
		/// <summary>Fills the bound texture with the bitmap: the texture now shows it.</summary>
		public static void TexImage2D(int target, int level, Bitmap bitmap, int border)
		{
			if (bitmap.IsRecycled)
				throw new System.ArgumentException("bitmap is recycled");
			var texture = GlContext.Current.BoundTexture(GlContext.Current.ActiveUnit, target);
			if (texture != null) {
				texture.Sources.Clear();
				texture.Sources.Add(bitmap.StandInName);
			}
		}

		public static int GetInternalFormat(Bitmap bitmap)
		{
			if (bitmap.IsRecycled)
				throw new System.ArgumentException("bitmap is recycled");
			// Always RGBA here, whatever the bitmap's config, unlike Android, which derives the
			// format from the config.
			return GLES20.GlRgba;
		}
	}

	public class GLU : Java.Lang.Object
	{
		public static string GluErrorString(int error)
		{
			switch (error) {
			case GLES20.GlNoError: return "no error";
			case 0x0500: return "invalid enum";
			case 0x0501: return "invalid value";
			case 0x0502: return "invalid operation";
			case 0x0505: return "out of memory";
			default: return null;
			}
		}
	}
}
