/*
 * Get creates the single instance on its first access. Each method passes the key straight to
 * PlayerPrefs, so values written here and values written through PlayerPrefs directly are the same
 * entries.
 */
using UnityEngine;

/// <summary>
/// Typed preferences over UnityEngine.PlayerPrefs. Save writes them out.
/// </summary>
public class PidPlayerPrefs
{
	private static PidPlayerPrefs _instance = null;

	public static PidPlayerPrefs Get
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PidPlayerPrefs();
			}
			return _instance;
		}
	}

	public void SetInt(string key, int v)
	{
		PlayerPrefs.SetInt(key, v);
	}

	public int GetInt(string key)
	{
		// PlayerPrefs gives 0 for a missing key, and the overload below lets the caller choose
		// that default instead.
		return PlayerPrefs.GetInt(key);
	}

	public int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public bool HasKeyInt(string key)
	{
		// The three HasKey methods check only that the key exists, not the type stored under it.
		return PlayerPrefs.HasKey(key);
	}

	public void SetFloat(string key, float v)
	{
		PlayerPrefs.SetFloat(key, v);
	}

	public float GetFloat(string key)
	{
		return PlayerPrefs.GetFloat(key);
	}

	public bool HasKeyFloat(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public void SetString(string key, string v)
	{
		PlayerPrefs.SetString(key, v);
	}

	public string GetString(string key)
	{
		return PlayerPrefs.GetString(key);
	}

	public bool HasKeyString(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public void Save()
	{
		PlayerPrefs.Save();
	}
}
