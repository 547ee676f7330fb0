// Part of a stand-in for the Unity engine: materials and shaders. A material keeps the properties set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

		/// <summary>A placeholder shader.</summary>
		internal Shader() { }

		/// <summary>Every name is a shader: there is no shader list to miss in.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!_found.TryGetValue(name, out shader) || !shader)
			{
				shader = new Shader();
				shader.name = name;
				_found[name] = shader;
			}
			return shader;
		}
	}

	/// <summary>
	/// Colors and vectors share one store, as in the engine (a color property reads back as a vector). "_Color" is
	/// white and "_MainTex" has no texture until set; a property never set reads as zero.
	/// </summary>
	public class Material : Object
	{
		Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> _floats = new Dictionary<string, float>();
		Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();
		/// <summary>The renderer whose instance this material is (Renderer.material makes one on first access).</summary>
		internal Renderer _owner;

		/// <summary>A placeholder material.</summary>
		internal Material() : this(Shader.Find("Diffuse")) { }

		public Material(Shader shader)
		{
			this.shader = shader;
			_vectors["_Color"] = Vector4.one;
			_textures["_MainTex"] = null;
		}

		public Material(Material source)
		{
			name = source.name;
			CopyFrom(source);
		}

		void CopyFrom(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			_vectors = new Dictionary<string, Vector4>(source._vectors);
			_floats = new Dictionary<string, float>(source._floats);
			_textures = new Dictionary<string, Texture>(source._textures);
			_offsets = new Dictionary<string, Vector2>(source._offsets);
			_scales = new Dictionary<string, Vector2>(source._scales);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void SetColor(string propertyName, Color color) { _vectors[propertyName] = color; }
		public Color GetColor(string propertyName) { return GetVector(propertyName); }
		public void SetVector(string propertyName, Vector4 vector) { _vectors[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { Vector4 v; return _vectors.TryGetValue(propertyName, out v) ? v : Vector4.zero; }
		public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
		internal void SetTexture(string propertyName, Texture texture) { _textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return _textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { _offsets[propertyName] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { _scales[propertyName] = scale; }
		internal Vector2 GetTextureScale(string propertyName) { Vector2 v; return _scales.TryGetValue(propertyName, out v) ? v : Vector2.one; }

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.CopyFrom(this);
			copy._owner = null;
			return copy;
		}
	}
}
