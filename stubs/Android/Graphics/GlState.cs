// The stand-in GL's state: one context per render thread (GLSurfaceView) or EGL context, tracking which bitmaps each texture and frame hold.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.Opengl
{
	/// <summary>What a drawing target (a window surface or a framebuffer's colour texture) shows: the bitmap names drawn into it since it was last cleared.</summary>
	internal sealed class GlImage
	{
		public readonly List<string> Sources = new List<string>();

		public void Add(IEnumerable<string> sources)
		{
			foreach (var s in sources.ToList())
				if (!Sources.Contains(s))
					Sources.Add(s);
		}
	}

	internal sealed class GlProgram
	{
		public readonly List<int> Shaders = new List<int>();
		public readonly Dictionary<string, int> Attributes = new Dictionary<string, int>();
		public readonly Dictionary<string, int> Uniforms = new Dictionary<string, int>();
		// Uniform location -> texture target of each sampler; samplers read texture unit 0 (nothing sets them otherwise).
		public readonly Dictionary<int, int> SamplerTargets = new Dictionary<int, int>();
	}

	internal sealed class GlContext
	{
		[System.ThreadStatic]
		static GlContext _current;

		/// <summary>The calling thread's context; a thread that made none current gets one of its own drawing offscreen.</summary>
		public static GlContext Current {
			get { return _current ?? (_current = new GlContext()); }
			set { _current = value; }
		}

		static readonly Regex AttributeDecl = new Regex(@"\battribute\s+(?:(?:lowp|mediump|highp)\s+)?\w+\s+(\w+)");
		static readonly Regex UniformDecl = new Regex(@"\buniform\s+(?:(?:lowp|mediump|highp)\s+)?(\w+)\s+(\w+)");
		static readonly Regex Comment = new Regex(@"//[^\n]*|/\*.*?\*/", RegexOptions.Singleline);

		int _nextId = 1;

		/// <summary>The window surface framebuffer 0 draws to.</summary>
		public GlImage DrawSurface = new GlImage();

		public readonly Dictionary<int, GlImage> Textures = new Dictionary<int, GlImage>();
		public readonly Dictionary<int, int> Framebuffers = new Dictionary<int, int>(); // id -> colour texture (0: none)
		public readonly Dictionary<int, KeyValuePair<int, string>> Shaders = new Dictionary<int, KeyValuePair<int, string>>(); // id -> type, source
		public readonly Dictionary<int, GlProgram> Programs = new Dictionary<int, GlProgram>();
		readonly Dictionary<long, int> _bindings = new Dictionary<long, int>(); // (unit, target) -> texture

		public int BoundFramebuffer;
		public int ActiveUnit;
		public int CurrentProgram;

		public int NewId() { return _nextId++; }

		static long Key(int unit, int target) { return ((long)unit << 32) | (uint)target; }

		public void BindTexture(int target, int texture)
		{
			if (texture != 0 && !Textures.ContainsKey(texture))
				Textures[texture] = new GlImage();
			_bindings[Key(ActiveUnit, target)] = texture;
		}

		public GlImage BoundTexture(int unit, int target)
		{
			int id;
			GlImage image;
			return _bindings.TryGetValue(Key(unit, target), out id) && Textures.TryGetValue(id, out image) ? image : null;
		}

		public void DeleteTexture(int id)
		{
			Textures.Remove(id);
			foreach (var key in _bindings.Where(b => b.Value == id).Select(b => b.Key).ToList())
				_bindings[key] = 0;
		}

		/// <summary>The image drawing goes to: the window surface, or the colour texture of the bound framebuffer.</summary>
		public GlImage Target {
			get {
				if (BoundFramebuffer == 0)
					return DrawSurface;
				int texture;
				GlImage image;
				return Framebuffers.TryGetValue(BoundFramebuffer, out texture) && Textures.TryGetValue(texture, out image) ? image : null;
			}
		}

		public void Link(GlProgram program)
		{
			program.Attributes.Clear();
			program.Uniforms.Clear();
			program.SamplerTargets.Clear();
			foreach (var shader in program.Shaders) {
				KeyValuePair<int, string> source;
				if (!Shaders.TryGetValue(shader, out source))
					continue;
				var code = Comment.Replace(source.Value, " ");
				foreach (Match m in AttributeDecl.Matches(code))
					if (!program.Attributes.ContainsKey(m.Groups[1].Value))
						program.Attributes[m.Groups[1].Value] = program.Attributes.Count;
				foreach (Match m in UniformDecl.Matches(code)) {
					var name = m.Groups[2].Value;
					if (program.Uniforms.ContainsKey(name))
						continue;
					int location = program.Uniforms.Count;
					program.Uniforms[name] = location;
					if (m.Groups[1].Value == "sampler2D")
						program.SamplerTargets[location] = GLES20.GlTexture2d;
					else if (m.Groups[1].Value == "samplerExternalOES")
						program.SamplerTargets[location] = GLES11Ext.GlTextureExternalOes;
				}
			}
		}

		/// <summary>A draw call: the target now also shows what the current program's samplers read.</summary>
		public void Draw()
		{
			GlProgram program;
			var target = Target;
			if (target == null || !Programs.TryGetValue(CurrentProgram, out program))
				return;
			foreach (var sampler in program.SamplerTargets) {
				var texture = BoundTexture(0, sampler.Value);
				if (texture != null)
					target.Add(texture.Sources);
			}
		}
	}
}
