// Stand-in for the Unity engine: Resources.Load from the Resources/ folder next to the program.
// A text file is a TextAsset; a .prefab file lists the components of a prefab and their set fields, a line each
// (see LoadPrefab); art is a zero-byte placeholder whose extension names its kind.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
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
		/// <summary>The folder that Load reads, next to the program.</summary>
		static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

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

		/// <summary>
		/// A line is "[Child/Path:] Type [field=value ...]" or "[Child/Path:] layer Name". A field may be a settable
		/// property, or "field.inner" for a field of a field. A value is a number, bool,
		/// enum name, string, "x,y[,z]" vector or "r,g,b,a" colour, "@Child/Path" (or "@" for the root) for an object of
		/// the prefab, a Resources path for an asset, or an array of these separated by ';' (nothing for an empty one).
		/// </summary>
		static GameObject LoadPrefab(string file)
		{
			GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file), true);
			List<Action> assignments = new List<Action>();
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
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				if (words[0] == "layer")
				{
					target.layer = LayerMask.NameToLayer(words[1]);
					continue;
				}
				Component component = target.AddComponent(FindType(words[0]));
				for (int i = 1; i < words.Length; ++i)
				{
					string[] pair = words[i].Split(new char[] { '=' }, 2);
					assignments.Add(() => SetField(root, component, pair[0], pair[1]));
				}
			}
			foreach (Action assign in assignments) assign();
			return root;
		}

		/// <summary>Sets a field or settable property of the component; "a.b" reaches into a field's own fields.</summary>
		static void SetField(GameObject root, Component component, string name, string text)
		{
			string[] path = name.Split('.');
			object[] owners = new object[path.Length];
			owners[0] = component;
			for (int i = 0; i < path.Length - 1; ++i) owners[i + 1] = Find(owners[i], path[i]).GetValue(owners[i]);
			Member last = Find(owners[path.Length - 1], path[path.Length - 1]);
			last.SetValue(owners[path.Length - 1], Parse(root, last.Type, text));
			// A struct met on the way is a copy: put each one back into its owner.
			for (int i = path.Length - 2; i >= 0; --i) Find(owners[i], path[i]).SetValue(owners[i], owners[i + 1]);
		}

		class Member
		{
			public FieldInfo _field;
			public PropertyInfo _property;
			public Type Type { get { return _field != null ? _field.FieldType : _property.PropertyType; } }
			public object GetValue(object o) { return _field != null ? _field.GetValue(o) : _property.GetValue(o); }
			public void SetValue(object o, object v) { if (_field != null) _field.SetValue(o, v); else _property.SetValue(o, v); }
		}

		static Member Find(object owner, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				Member m = new Member();
				m._field = t.GetField(name, flags);
				PropertyInfo p = t.GetProperty(name, flags);
				m._property = p != null && p.CanWrite ? p : null;
				if (m._field != null || m._property != null) return m;
			}
			throw new ArgumentException("No field " + name + " on " + owner.GetType().Name + " in a prefab");
		}

		static object Parse(GameObject root, Type type, string text)
		{
			if (text.StartsWith("@"))
			{
				Transform t = text.Length == 1 ? root.transform : root.transform.Find(text.Substring(1));
				return type == typeof(GameObject) ? (object)t.gameObject : t.GetComponent(type);
			}
			if (type.IsArray)
			{
				string[] items = text.Length == 0 ? new string[0] : text.Split(';');
				Array array = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; ++i) array.SetValue(Parse(root, type.GetElementType(), items[i]), i);
				return array;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Load(text, type);
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type == typeof(string) || type == typeof(bool)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			float[] n = Array.ConvertAll(text.Split(','), x => float.Parse(x, CultureInfo.InvariantCulture));
			if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
			if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
			if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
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
