// Stand-in for the Unity engine: Resources.Load from the Resources/ folder next to the program.
// A text file is a TextAsset; a .prefab file lists the components of a prefab ("Type", or "Child/Path: Type"
// for a child object); art is a zero-byte placeholder whose extension names its kind.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }
		public byte[] bytes { get { return (byte[])_bytes.Clone(); } }
		public string text { get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		/// <summary>The folder that Load reads; next to the program unless the host or a test points it elsewhere.</summary>
		public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
		{
			{ ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".tga", "Texture2D" }, { ".psd", "Texture2D" }, { ".tif", "Texture2D" },
			{ ".wav", "AudioClip" }, { ".ogg", "AudioClip" }, { ".mp3", "AudioClip" }, { ".aif", "AudioClip" },
			{ ".ttf", "Font" }, { ".otf", "Font" }, { ".fontsettings", "Font" },
			{ ".mat", "Material" }, { ".shader", "Shader" }, { ".anim", "AnimationClip" }, { ".fbx", "Mesh" }, { ".asset", "Mesh" },
		};

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? string.Empty);
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(path)) continue;
				Object asset;
				if (!_cache.TryGetValue(file, out asset) || !asset)
				{
					asset = LoadFile(file);
					if (asset == null) continue;
					asset.name = Path.GetFileName(path);
					_cache[file] = asset;
				}
				if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}

		static Object LoadFile(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".prefab") return LoadPrefab(file);
			string kind;
			if (Kinds.TryGetValue(ext, out kind)) return (Object)Activator.CreateInstance(typeof(Object).Assembly.GetType("UnityEngine." + kind), true);
			return new TextAsset(File.ReadAllBytes(file));
		}

		static GameObject LoadPrefab(string file)
		{
			GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file), true);
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				GameObject target = root;
				int colon = line.IndexOf(':');
				if (colon >= 0)
				{
					foreach (string part in line.Substring(0, colon).Trim().Split('/'))
					{
						Transform child = target.transform.Find(part);
						if (child == null)
						{
							GameObject o = new GameObject(part, true);
							o.transform.SetParentRaw(target.transform);
							child = o.transform;
						}
						target = child.gameObject;
					}
					line = line.Substring(colon + 1).Trim();
				}
				if (line.Length > 0) target.AddComponent(FindType(line));
			}
			return root;
		}

		internal static Type FindType(string name)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null) return t;
			}
			throw new ArgumentException("Unknown component type in a prefab: " + name);
		}

		internal static IEnumerable<Object> LoadedAssets() { return new List<Object>(_cache.Values); }

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op._isDone = true;
			return op;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindObjects(type, true); }
	}

	public struct LayerMask
	{
		static List<string> _layers;
		int _mask;

		public int value { get { return _mask; } set { _mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask._mask; }
		public static implicit operator LayerMask(int mask) { LayerMask m = new LayerMask(); m._mask = mask; return m; }

		/// <summary>The layers are the project's, from ProjectSettings/TagManager.txt ("index name" a line).</summary>
		static List<string> Layers
		{
			get
			{
				if (_layers != null) return _layers;
				_layers = new List<string>(new string[32]);
				foreach (string line in ProjectSettings.Lines("TagManager.txt"))
				{
					int space = line.IndexOf(' ');
					_layers[int.Parse(line.Substring(0, space))] = line.Substring(space + 1).Trim();
				}
				return _layers;
			}
		}

		public static int NameToLayer(string layerName) { return Layers.IndexOf(layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? Layers[layer] ?? string.Empty : string.Empty; }
	}
}
