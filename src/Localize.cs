using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's string tables, one per Type, read from Resources/Localization/&lt;Type&gt; with
/// CSVReader on first use. A table's header row is "key" followed by one column per language,
/// named as SystemLanguage names it ("English", "French", ...). The English column is required;
/// a language without a column, or an empty cell, shows the English text.
/// </summary>
public static class Localize
{
	public enum Type
	{
		Achievements,
		Backpack,
		Dialog,
		General,
		Levels,
		Menu,
		System,
		Tutorial,
	}

	private class Table
	{
		public List<string> _header;
		public Dictionary<string, List<string>> _rows = new Dictionary<string, List<string>>();
	}

	private const string TablePath = "Localization/";
	private const int EnglishColumn = 1;

	private static Dictionary<Type, Table> _tables = new Dictionary<Type, Table>();

	/// <summary>
	/// Same order as MainMenu._languageNames.
	/// </summary>
	public static readonly List<SystemLanguage> SupportedLanguages = new List<SystemLanguage>
	{
		SystemLanguage.English,
		SystemLanguage.French,
		SystemLanguage.Italian,
		SystemLanguage.German,
		SystemLanguage.Spanish,
		SystemLanguage.Japanese,
	};

	public static SystemLanguage language = SystemLanguage.English;

	/// <summary>
	/// The key itself comes back when the table has no such key.
	/// </summary>
	public static string Get(string key, Type table)
	{
		List<string> row;
		Table t = GetTable(table);
		if (!t._rows.TryGetValue(key, out row))
		{
			return key;
		}

		int column = t._header.IndexOf(language.ToString());
		if (column > EnglishColumn && column < row.Count && row[column].Length > 0)
		{
			return row[column];
		}
		return row[EnglishColumn];
	}

	/// <summary>
	/// Looks the key up in every table, in Type order; text that no table holds comes back as it is.
	/// </summary>
	public static string Get(string key)
	{
		foreach (Type table in System.Enum.GetValues(typeof(Type)))
		{
			if (GetTable(table)._rows.ContainsKey(key))
			{
				return Get(key, table);
			}
		}
		return key;
	}

	/// <summary>
	/// Drops the loaded tables; each one is read again on its next use.
	/// </summary>
	public static void Destroy()
	{
		_tables.Clear();
	}

	private static Table GetTable(Type table)
	{
		Table t;
		if (_tables.TryGetValue(table, out t))
		{
			return t;
		}

		t = new Table();
		TextAsset asset = Resources.Load(TablePath + table) as TextAsset;
		if (asset == null)
		{
			Debug.LogError("Localize: no string table " + TablePath + table);
			t._header = new List<string>();
		}
		else
		{
			foreach (List<string> record in new CSVReader(asset.bytes))
			{
				if (t._header == null)
				{
					t._header = record;
				}
				else
				{
					t._rows[record[0]] = record;
				}
			}
		}
		_tables[table] = t;
		return t;
	}
}
