/*
 * Holds editor and debug settings as one instance shared by the whole game. Get reuses a loaded
 * instance or creates one. A created instance runs Start, which fills the JSONMember fields from a
 * text resource. Any field the JSON leaves out keeps the default shown here.
 */
using System;
using System.Collections;
using UnityEngine;

public class EditorInterface : ScriptableObject
{
	private static EditorInterface _instance;
	private const string BUILD_PATH = "Config/EditorInterfaceBuild";
	private const string FINAL_PATH = "Config/EditorInterfaceBuildFinal";
	private const string FULL_PATH = "Assets/Pid/Assets/Resources/Config/EditorInterface.txt";
	public bool _builtRelease = false;
	
	[JSONMember] public bool _audio			= true;
	[JSONMember] public bool _music 		= true;
	[JSONMember] public bool _layerAI 		= false;
	[JSONMember] public bool _layerCollision = false;
	[JSONMember] public bool _layerCamera 	= false;
	[JSONMember] public bool _layerNavigation = false;
	[JSONMember] public bool _layerGameplay = false;
	[JSONMember] public bool _layerAnimations = false;
	[JSONMember] public bool _layerRoomActivators = false;
	[JSONMember] public bool _layerSplineLines = false;
	[JSONMember] public bool _layerAudio	= false;
	[JSONMember] public bool _layerText		= false;
	[JSONMember] public bool _allowSlowMotion = false;

	[JSONMember] public string _startGameLevelName = string.Empty;
		
	[JSONMember] public bool _isImmortal	= false;
	
	[JSONMember] public bool _showFPS 		= false;
	[JSONMember] public bool _showObjectCount = false;
	[JSONMember] public bool _memoryLeakDetection = false;
	[JSONMember] public bool _printActivationControlDebug = false;
	[JSONMember] public bool _noGhost		= false;
	[JSONMember] public bool _translation	= false;
	
	[JSONMember] public bool _skipMenu		= false;
	[JSONMember] public bool _forceDemo		= false;
	
	/// <summary>
	/// The default of 0 matches none of the named modes below.
	/// </summary>
	[JSONMember] public int _backpackMode = 0; public static class BackpackMode { public const int GB = 1, CUSTOM = 2, UNLIMITED = 3; }
	[JSONMember] public Hashtable _backpackCustomItems = null;
	[JSONMember] public bool _forceFull		= false;
	
	[JSONMember] public bool _useDOF = true;
	[JSONMember] public bool _useCC = true;
	[JSONMember] public bool _useWF = true;
	[JSONMember] public bool _useBlur = true;
	[JSONMember] public bool _useAA = true;
	
	[JSONMember] public bool _showDebug = false;
	[JSONMember] public string _ps3RatingLogo = string.Empty;
	[JSONMember] public bool _hideUpsell = false;
	[JSONMember] public bool _overrideStartGame = false;
	
	private void Start()
	{	
		// Whenever this runs, path ends as FINAL_PATH and _builtRelease as true.
		string path = BUILD_PATH;	
			_builtRelease = true;
			path = FINAL_PATH;
		
		TextAsset ta = (TextAsset)Resources.Load(path);
		
		// With no resource at that path, every field keeps its default.
		if(ta)
		{
			JSON.DecodeObject(ta.bytes, this);
		}
		
		// After Start the custom item table is never null, even when the JSON holds none.
		if(_backpackCustomItems == null)
			_backpackCustomItems = new Hashtable();
	}
	
	public void Save()
	{
	}
	
	public static EditorInterface Get
	{
		get 
		{
			if(_instance == null)
			{
				// An instance that is already loaded is reused as is, and Start is not called for
				// it here.
				UnityEngine.Object[] list = Resources.FindObjectsOfTypeAll(typeof(EditorInterface));
				
				if(list.Length == 0)
				{
					_instance = CreateInstance<EditorInterface>();
					// DontSave and DontDestroyOnLoad keep the created instance out of saved assets
					// and alive across scene loads.
					_instance.hideFlags = HideFlags.DontSave;
					DontDestroyOnLoad(_instance);
					_instance.Start();
				}
				else
					_instance = (EditorInterface)list[0];				
			}
			
			return _instance;
		}
	}	
}
