/*
 * Serves build version values from a JSON text resource that is read once, through a lazily
 * created single instance. Each property looks up its key in the decoded table, except
 * unity_version, which comes from the running engine.
 */
using UnityEngine;
using System.Collections;

public class Version
{
    private Hashtable _jsonVersion;
    
    private Version()
    {
		string file = "Config/Version";
		TextAsset jsonFile = (Resources.Load(file) as TextAsset);
		if (jsonFile)
        {
			_jsonVersion = JSON.Decode(jsonFile.bytes);
        }
    }
    
    /// <summary>
    /// Created on first access and never replaced, so a resource missing at that moment is not
    /// loaded again later.
    /// </summary>
    private static Version _instance = null;
    private static Version Inst
    {
        get
        {
            if(_instance == null)
            {
                _instance = new Version();
            }
            return _instance;
        }
    }
    
    public static T Get<T>(string key)
    {
        return JSON.Find<T>(Inst._jsonVersion, key);
    }
    
    public static string app_ver { get { return Get<string>("app_ver"); }}
    public static string svn_rev { get { return Get<string>("svn_rev"); }}
    public static string svn_date { get { return Get<string>("svn_date"); }}
    public static string svn_url { get { return Get<string>("svn_url"); }}
    public static string svn_range { get { return Get<string>("svn_range"); }}
    public static string unity_version{ get { return Application.unityVersion; }}
}
