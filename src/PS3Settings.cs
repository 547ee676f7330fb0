using UnityEngine;
using System.Collections;

/// <summary>
/// Global access to all PS3Settings.json files.
/// </summary>
public class PS3Settings
{
    private static Hashtable _ps3Settings = null;
	public enum Region { INVALID, SCEE, SCEA };
	/// <summary>
	/// An unknown region string gives INVALID, while a missing key leaves region null and Equals
	/// then throws.
	/// </summary>
	public static Region REGION { get { string region = Get<string>("REGION"); if ( region.Equals( "SCEE" )) return Region.SCEE; else if ( region.Equals( "SCEA" )) return Region.SCEA; return Region.INVALID; }}

    /// <summary>
    /// Calling this again reloads the file; a missing resource leaves any earlier settings in
    /// place.
    /// </summary>
    public static void LoadSettings()
    {
        string file = "Config/Ps3Settings";
        TextAsset jsonFile = (Resources.Load(file) as TextAsset);
        if (jsonFile)
        {
			_ps3Settings = JSON.Decode(jsonFile.bytes);
        }
    }

    public static T Get<T>(string setting)
    {
        // Loading is lazy, but when the file is absent _ps3Settings stays null and loading is
        // retried on every call.
        if (_ps3Settings == null)
        {
            LoadSettings();
        }
        return JSON.Find<T>(_ps3Settings, setting);
    }

    //Our app title ID given to us by Sony
	public static string TITLE_ID { get { return Get<string>("TITLE_ID"); }}

    //Our communication ID given to us by Sony
	public static string COMMUNICATION_ID { get { return Get<string>("COMMUNICATION_ID"); }}

    //Signature used to "sign" our app
	public static byte[] COMMUNICATION_SIGNATURE {get {return System.Convert.FromBase64String(Get<string>("COMMUNICATION_SIGNATURE"));}}

    //Passphrase used to "sign" our app
    public static byte[] COMMUNICATION_PASSPHRASE { get { return System.Convert.FromBase64String(Get<string>("COMMUNICATION_PASSPHRASE")); } }

    //Our content ID given to us by Sony
    public static string CONTENT_ID { get { return Get<string>("CONTENT_ID"); } }

    //Rating logo to be used in the Content Manager upload screen
    public static string RATING_LOGO { get { return Get<string>("RATING_LOGO"); } }

    //Lowest age for which the game is suitable
    public static int MINIMUM_ONLINE_CONTENT_AGE { get { return Get<int>("MINIMUM_ONLINE_CONTENT_AGE"); } }
}
