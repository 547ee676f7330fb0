// Stand-in for the Unity engine: Application, Time, Debug, Screen, QualitySettings and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
	}

	public static class Application
	{
		internal static string _loadedLevelName = string.Empty;

		public static AsyncOperation LoadLevelAsync(string name) { return Engine.QueueLoad(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.QueueLoad(index); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.QueueLoad(name, true); }
		public static string loadedLevelName { get { return _loadedLevelName; } }
		public static void Quit() { Engine.RequestQuit(); }
		/// <summary>
		/// Always false in this stub; Unity reports true while the game runs inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always true in this stub; Unity reports false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static string unityVersion { get { return "3.5.7f6"; } }
	}

	public static class Time
	{
		internal static float _time, _deltaTime, _fixedTime, _realtime, _timeScale = 1f;
		internal static int _frameCount;
		internal static bool _inFixedStep;

		public static float time { get { return _inFixedStep ? _fixedTime : _time; } }
		public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return _fixedTime; } }
		public static int frameCount { get { return _frameCount; } }
		public static float realtimeSinceStartup { get { return _realtime; } }
		public static float timeScale { get { return _timeScale; } set { _timeScale = value; } }

		internal static void Advance()
		{
			++_frameCount;
			// Real time moves by the fixed frame length, not by the wall clock as in Unity, so
			// realtimeSinceStartup stays in step with frames and ignores timeScale.
			_realtime += Engine.FrameTime;
			_deltaTime = Engine.FrameTime * _timeScale;
			_time += _deltaTime;
		}

		internal static void Reset()
		{
			_time = _deltaTime = _fixedTime = _realtime = 0f;
			_timeScale = 1f;
			_frameCount = 0;
			_inFixedStep = false;
			fixedDeltaTime = 0.02f;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context object is ignored here; Unity uses it to link the console entry to that
		/// object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		internal static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		/// <summary>
		/// These draw nothing; Unity draws such lines in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

		static string _last;
		static int _repeats;

		/// <summary>The console collapses a message repeated at once into a count, as the editor's console can.</summary>
		static void Write(LogType type, object message)
		{
			string text = "[" + type + "] " + (message == null ? "Null" : message.ToString());
			if (type == LogType.Error || type == LogType.Exception) Engine.Errors.Add(text);
			if (text == _last)
			{
				++_repeats;
				return;
			}
			if (_repeats > 0) Console.Error.WriteLine("(repeated " + _repeats + " more times)");
			_last = text;
			_repeats = 0;
			Console.Error.WriteLine(text);
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		internal int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	/// <summary>A fixed window; the resolution list is the desktop's usual modes.</summary>
	public static class Screen
	{
		static readonly int[,] Modes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;

		/// <summary>
		/// Always the last listed mode; Unity reports the desktop's actual current mode.
		/// </summary>
		public static Resolution currentResolution { get { return Mode(Modes.GetLength(0) - 1); } }

		public static Resolution[] resolutions
		{
			get
			{
				Resolution[] list = new Resolution[Modes.GetLength(0)];
				for (int i = 0; i < list.Length; ++i) list[i] = Mode(i);
				return list;
			}
		}

		static Resolution Mode(int i) { Resolution r = new Resolution(); r.width = Modes[i, 0]; r.height = Modes[i, 1]; r.refreshRate = 60; return r; }

		/// <summary>
		/// The new size applies at once here; Unity applies a resolution change only when the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	/// <summary>The quality levels are the project's, from ProjectSettings/QualitySettings.txt.</summary>
	public static class QualitySettings
	{
		static int _level;

		public static string[] names { get { return ProjectSettings.Lines("QualitySettings.txt").ToArray(); } }
		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		/// <summary>
		/// applyExpensiveChanges is ignored and only the index is kept; Unity also applies the
		/// chosen level's settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = Mathf.Clamp(index, 0, names.Length - 1); }
	}

	/// <summary>The project's settings files, shipped next to the program in ProjectSettings/.</summary>
	internal static class ProjectSettings
	{
		internal static List<string> Lines(string file)
		{
			List<string> lines = new List<string>();
			string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", file);
			if (!File.Exists(path)) return lines;
			foreach (string line in File.ReadAllLines(path))
			{
				string l = line.Trim();
				if (l.Length > 0 && l[0] != '#') lines.Add(l);
			}
			return lines;
		}
	}

	/// <summary>Preferences kept in a file (by default PlayerPrefs.txt in the working folder).</summary>
	public static class PlayerPrefs
	{
		/// <summary>Where the preferences live; the host and the tests may point it elsewhere.</summary>
		public static string FilePath = "PlayerPrefs.txt";
		static Dictionary<string, object> _values;
		static string _loadedFrom;

		static Dictionary<string, object> Values
		{
			get
			{
				if (_values != null && _loadedFrom == FilePath) return _values;
				_values = new Dictionary<string, object>();
				_loadedFrom = FilePath;
				if (File.Exists(FilePath))
				{
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						string[] parts = line.Split('\t');
						if (parts.Length != 3) continue;
						string key = Uri.UnescapeDataString(parts[1]), value = Uri.UnescapeDataString(parts[2]);
						if (parts[0] == "i") _values[key] = int.Parse(value, CultureInfo.InvariantCulture);
						else if (parts[0] == "f") _values[key] = float.Parse(value, CultureInfo.InvariantCulture);
						else _values[key] = value;
					}
				}
				return _values;
			}
		}

		/// <summary>Drops the values held in memory, so the next read comes from the file.</summary>
		public static void Reload() { _values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }

		/// <summary>
		/// Values reach the file only through Save; Unity also writes preferences out when the
		/// application quits.
		/// </summary>
		public static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				text.Append(type).Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
			}
			File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
		}
	}
}
