/*
 * Decode turns UTF-8 bytes into a string, drops a leading byte order mark and hands the text to a
 * recursive-descent Parser whose methods share one index passed by ref. DecodeObject and both Find
 * methods read the resulting Hashtable and pass each value through Convert to reach the field type
 * or the requested type. Text that does not form the expected value raises FormatException.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Marks a field that JSON.DecodeObject fills from the config value of the same name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class JSONMemberAttribute : Attribute
{
}

/// <summary>
/// JSON decoder for the config files: objects become Hashtables, arrays ArrayLists, numbers doubles, true and
/// false bools, and strings strings.
/// </summary>
public static class JSON
{
	public static Hashtable Decode(byte[] json)
	{
		return Decode(Encoding.UTF8.GetString(json));
	}

	public static Hashtable Decode(string json)
	{
		int index = 0;
		// The as-cast gives null when the top value is an array, string, number or literal. Text
		// after the first value is never read.
		return new Parser(json.TrimStart('\uFEFF')).Value(ref index) as Hashtable;
	}

	/// <summary>
	/// Overwrites the [JSONMember] fields of the target with the values of the same name.
	/// </summary>
	public static void DecodeObject(byte[] json, object target)
	{
		Hashtable table = Decode(json);
		// Public and private instance fields are both candidates. A null table, from a non-object
		// top value, leaves every field as it was.
		foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (table != null && table.ContainsKey(field.Name) && field.IsDefined(typeof(JSONMemberAttribute), true))
			{
				field.SetValue(target, Convert(table[field.Name], field.FieldType));
			}
		}
	}

	/// <summary>
	/// Walks a path of keys separated by '/', e.g. "CommonNPC/Butler"; null when a key is missing.
	/// </summary>
	public static object Find(Hashtable table, string path)
	{
		object node = table;
		// For "A/B", table["A"] must itself be a Hashtable holding "B". An array or number partway
		// along ends in null, and so does a key whose value is JSON null.
		foreach (string key in path.Split('/'))
		{
			Hashtable t = node as Hashtable;
			if (t == null || !t.ContainsKey(key))
			{
				return null;
			}
			node = t[key];
		}
		return node;
	}

	/// <summary>
	/// The value at the path converted to T (a JSON number to an int, say); default(T) when there is none.
	/// </summary>
	public static T Find<T>(Hashtable table, string path)
	{
		object value = table == null ? null : Find(table, path);
		// For example, Find<int> on the decoded 2.0 gives 2, and a missing key gives 0.
		return value == null ? default(T) : (T)Convert(value, typeof(T));
	}

	private static object Convert(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value))
		{
			return value;
		}
		if (type.IsEnum)
		{
			// An enum accepts a member name as a string or a number, so 2.0 gives the member whose
			// value is 2.
			return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, System.Convert.ToInt32(value, CultureInfo.InvariantCulture));
		}
		return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	private class Parser
	{
		private readonly string _json;

		public Parser(string json)
		{
			_json = json;
		}

		/// <summary>
		/// Each parse method leaves i just past what it consumed, so the caller continues from
		/// there. The first non-space character picks the kind of value.
		/// </summary>
		public object Value(ref int i)
		{
			SkipSpace(ref i);
			if (i >= _json.Length)
			{
				throw new FormatException("JSON: unexpected end");
			}
			char c = _json[i];
			if (c == '{') return Object(ref i);
			if (c == '[') return Array(ref i);
			if (c == '"') return String(ref i);
			if (c == '-' || char.IsDigit(c)) return Number(ref i);
			if (Word(ref i, "true")) return true;
			if (Word(ref i, "false")) return false;
			if (Word(ref i, "null")) return null;
			throw new FormatException("JSON: unexpected '" + c + "' at " + i);
		}

		private Hashtable Object(ref int i)
		{
			Hashtable table = new Hashtable();
			++i;
			SkipSpace(ref i);
			// An empty object is handled before the loop. Inside the loop, a comma straight before
			// '}' makes String throw "string expected".
			if (_json[i] == '}')
			{
				++i;
				return table;
			}
			while (true)
			{
				SkipSpace(ref i);
				string key = String(ref i);
				Expect(ref i, ':');
				// A duplicate key keeps its last value.
				table[key] = Value(ref i);
				SkipSpace(ref i);
				if (_json[i] == '}')
				{
					++i;
					return table;
				}
				Expect(ref i, ',');
			}
		}

		private ArrayList Array(ref int i)
		{
			ArrayList list = new ArrayList();
			++i;
			SkipSpace(ref i);
			if (_json[i] == ']')
			{
				++i;
				return list;
			}
			while (true)
			{
				list.Add(Value(ref i));
				SkipSpace(ref i);
				if (_json[i] == ']')
				{
					++i;
					return list;
				}
				Expect(ref i, ',');
			}
		}

		private string String(ref int i)
		{
			if (_json[i] != '"')
			{
				throw new FormatException("JSON: string expected at " + i);
			}
			StringBuilder s = new StringBuilder();
			for (++i; _json[i] != '"'; ++i)
			{
				char c = _json[i];
				if (c != '\\')
				{
					s.Append(c);
					continue;
				}
				// The escape consumes the next character, so an escaped quote does not end the
				// loop.
				c = _json[++i];
				switch (c)
				{
					case 'b': s.Append('\b'); break;
					case 'f': s.Append('\f'); break;
					case 'n': s.Append('\n'); break;
					case 'r': s.Append('\r'); break;
					case 't': s.Append('\t'); break;
					case 'u': s.Append((char)int.Parse(_json.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; break;
					// Covers \" \\ \/ and any unknown escape, which keeps the escaped character.
					default: s.Append(c); break;
				}
			}
			++i;
			return s.ToString();
		}

		private double Number(ref int i)
		{
			int start = i;
			// Takes the longest run of these characters, so "-1.5e3" gives -1500. A run such as
			// "1-2" fails in double.Parse.
			while (i < _json.Length && "+-.eE0123456789".IndexOf(_json[i]) >= 0)
			{
				++i;
			}
			return double.Parse(_json.Substring(start, i - start), CultureInfo.InvariantCulture);
		}

		private bool Word(ref int i, string word)
		{
			if (string.CompareOrdinal(_json, i, word, 0, word.Length) != 0)
			{
				return false;
			}
			i += word.Length;
			return true;
		}

		private void Expect(ref int i, char c)
		{
			// Spaces before the expected character are skipped.
			SkipSpace(ref i);
			if (_json[i] != c)
			{
				throw new FormatException("JSON: '" + c + "' expected at " + i);
			}
			++i;
		}

		private void SkipSpace(ref int i)
		{
			while (i < _json.Length && char.IsWhiteSpace(_json[i]))
			{
				++i;
			}
		}
	}
}
