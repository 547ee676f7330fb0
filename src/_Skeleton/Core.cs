// Skeleton of missing classes: replaced by the real classes of this group.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PidTimer
{
	public static float _time;
	public static float _deltaTime;
	public static float _pausedTime;
	public static float _pausedDeltaTime;
	public static bool _isPaused;
	public void SetStartupValues() { }
	public void LateUpdate() { }
	public static string FormatTime(float seconds) { throw new System.NotImplementedException(); }
}

public static class Platform
{
	public static bool IsSteam;
	public static bool IsPc() { throw new System.NotImplementedException(); }
	public static bool IsPs3() { throw new System.NotImplementedException(); }
	public static bool IsXbox360() { throw new System.NotImplementedException(); }
}

public class PidPlayerPrefs
{
	public static PidPlayerPrefs Get;
	public void SetInt(string key, int v) { }
	public int GetInt(string key) { throw new System.NotImplementedException(); }
	public int GetInt(string key, int defaultValue) { throw new System.NotImplementedException(); }
	public bool HasKeyInt(string key) { throw new System.NotImplementedException(); }
	public void SetFloat(string key, float v) { }
	public float GetFloat(string key) { throw new System.NotImplementedException(); }
	public bool HasKeyFloat(string key) { throw new System.NotImplementedException(); }
	public void SetString(string key, string v) { }
	public string GetString(string key) { throw new System.NotImplementedException(); }
	public bool HasKeyString(string key) { throw new System.NotImplementedException(); }
	public void Save() { }
}

public static class PidDebug
{
	public static float GetAxis(string axis) { throw new System.NotImplementedException(); }
}

public static class JSON
{
	public static Hashtable Decode(byte[] json) { throw new System.NotImplementedException(); }
	public static Hashtable Decode(string json) { throw new System.NotImplementedException(); }
	public static void DecodeObject(byte[] json, object target) { }
	public static object Find(Hashtable table, string path) { throw new System.NotImplementedException(); }
	public static T Find<T>(Hashtable table, string path) { throw new System.NotImplementedException(); }
}

public class JSONMemberAttribute : System.Attribute
{
}

public static class Masks
{
	public static int Get(string name) { throw new System.NotImplementedException(); }
}

public class AnimSignature
{
}
namespace Corgi { class Placeholder { } }
