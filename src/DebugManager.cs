/*
 * Collects debug data while the game runs. An update pass samples managed heap size about four
 * times a second and keeps the peak. When the level carousel is on, it steps through a fixed level
 * list and counts each return to the starting level. Error, assert and exception log messages
 * become a red text box that fades over a few seconds, drawn by a GUI hook. Initialize must run
 * first: it subscribes to the MM state and level events and loads the font style that HandleLog
 * uses.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Manager for game debug flags and assorted debug information while playing the game.
/// </summary>
public class DebugManager : StaticManager
{
	/// <summary>
	/// Seconds an error box stays on screen; OnRender also divides by it to drive the fade.
	/// </summary>
	private const float LogVisibleTime = 5.0f;
	
	/// <summary>
	/// Starts as "none" and then holds the name passed with the most recent level-entered event.
	/// </summary>
	public static string PreviousLevel = "none";
	/// <summary>
	/// Peak managed heap bytes seen by InternalUpdate's quarter-second sampling, so short spikes
	/// between samples can be missed.
	/// </summary>
	public static long HighestMemoryUsed = 0;
	/// <summary>
	/// Carousel order: InternalUpdate moves from each entry to the next and wraps from the last
	/// index (119) back to 0.
	/// </summary>
	static readonly List<string> _levelList = new List<string> 
    {
		"Level_0_0_Landing",			// 0
		"Level_0_1_Reception_a",		// 1
		"Level_0_1_Reception_b",		// 2
		"Level_0_1_Reception_c",		// 3
		"Level_0_2_Cave_a",				// 4
		"Level_0_2_Cave_b",				// 5
		"Level_0_2_Cave_c",				// 6
		"Level_0_2_Cave_d",				// 7
		"Level_0_2_Cave_e",				// 8
		"Level_0_3_Attic_a0",			// 9
		"Level_0_3_Attic_a1",			// 10
		"Level_0_3_Attic_b",			// 11
		"Level_0_3_Attic_c",			// 12
		"Level_0_3_Attic_d",			// 13
		"Level_0_3_Attic_e",			// 14
		"Level_0_3_Attic_f",			// 15
		"Level_0_3_Attic_g",			// 16
		"Level_0_3_Attic_h",			// 17
		"Level_0_4_Halls_a",			// 18
		"Level_0_4_Halls_b",			// 19
		"Level_0_4_Halls_c",			// 20
		"Level_0_4_Halls_d",			// 21
		"Level_0_4_Halls_e",			// 22
		"Level_0_5_Boss",				// 23
		"Level_0_5_Boss2",				// 24
		
		"Level_1_1_SittingRoom_hub",	// 25
		"Level_1_1_SittingRoom_a",		// 26
		"Level_1_1_SittingRoom_b",		// 27
		"Level_1_1_SittingRoom_c",		// 28
		"Level_1_1_SittingRoom_d",		// 29
		"Level_1_1_SittingRoom_e",		// 30
		"Level_1_2_Dormatory_a",		// 31
		"Level_1_2_Dormatory_b",		// 32
		"Level_1_2_Dormatory_c",		// 33
		"Level_1_3_Library_a",			// 34
		"Level_1_3_Library_a2",			// 35
		"Level_1_3_Library_b",			// 36

		"Level_2_2_RoofTop_a",			// 37
		"Level_2_2_RoofTop_boss",		// 38
		"Level_2_2_RoofTop_busstop",	// 39
		"Level_2_3_Sunset_a",			// 40
		"Level_2_4_Midnight_a",			// 41
		"Level_2_4_Midnight_b",			// 42
		
		"Level_4_1_Factory_a1",			// 43
		"Level_4_1_Factory_a2",			// 44
		"Level_4_1_Factory_b1",			// 45
		"Level_4_1_Factory_b2",			// 46
		"Level_4_1_Factory_b3",			// 47
		"Level_4_1_Factory_b4",			// 48
		"Level_4_1_Factory_c1",			// 49
		"Level_4_1_Factory_c2",			// 50
		"Level_4_1_Factory_d1",			// 51
		"Level_4_1_Factory_d2",			// 52
		"Level_4_1_Factory_d3",			// 53
		"Level_4_1_Factory_d4",			// 54
		"Level_4_1_Factory_d5",			// 55
		"Level_4_1_Factory_e1",			// 56
		"Level_4_1_Factory_e2",			// 57
		"Level_4_1_Factory_e3",			// 58
		"Level_4_1_Factory_f1",			// 59
		"Level_4_1_Factory_f2",			// 60
		"Level_4_1_Factory_f3",			// 61
		"Level_4_1_Factory_f4",			// 62
		"Level_4_1_Factory_f5",			// 63
		"Level_4_1_Factory_f7",			// 64

		"Level_4_2_Workshop_hub",		// 65
		"Level_4_2_Workshop_b",			// 66
		"Level_4_2_Workshop_b1",		// 67
		"Level_4_2_Workshop_b2",		// 68
		"Level_4_2_Workshop_c",			// 69
		"Level_4_2_Workshop_d",			// 70
		"Level_4_2_Workshop_d2",		// 71
		"Level_4_3_Maze_a",				// 72
		"Level_4_3_Maze_c",				// 73
		"Level_4_4_Kitchens_a",			// 74
		"Level_4_4_Kitchens_b",			// 75
		"Level_4_4_Kitchens_c",			// 76
		
		"Level_5_1_Catacombs_a",		// 77
		"Level_5_1_Catacombs_b",		// 78
		"Level_5_1_Catacombs_c",		// 79
		"Level_5_1_Catacombs_d",		// 80
		"Level_5_1_Catacombs_e",		// 81
		"Level_5_2_Backstage_a",		// 82
		"Level_5_2_Backstage_b",		// 83
		"Level_5_2_Backstage_c",		// 84
		"Level_5_2_Backstage_d",		// 85
		"Level_5_3_Stages_a",			// 86
		"Level_5_3_Stages_a2",			// 87
		"Level_5_3_Stages_a3",			// 88
		"Level_5_3_Stages_a4",			// 89
		"Level_5_3_Stages_b",			// 90
		"Level_5_3_Stages_c",			// 91
		"Level_5_3_Stages_c2",			// 92
		"Level_5_3_Stages_c3",			// 93
		"Level_5_3_Stages_d",			// 94
		"Level_5_3_Stages_d2",			// 95
		"Level_5_3_Stages_d3",			// 96

		"Level_6_1_Mountains_a",		// 97
		"Level_6_2_BreakingTheAtmosphere_a",	// 98
		"Level_5_4_CastleExit_a",		// 99
		"Level_5_4_CastleExit_b",		// 100
		"Level_5_4_CastleExit_c",		// 101

		"Level_7_1_YellowGrounds_a",	// 102
		"Level_7_1_YellowGrounds_b",	// 103
		"Level_7_1_YellowGrounds_c",	// 104
		"Level_7_1_YellowGrounds_d",	// 105
		"Level_7_1_YellowGrounds_e",	// 106
		"Level_7_1_YellowGrounds_f",	// 107
		"Level_7_1_YellowGrounds_g",	// 108
		"Level_7_2_PlaygroundStronghold_a",	// 109
		"Level_7_2_PlaygroundStronghold_b",	// 110
		"Level_7_2_PlaygroundStronghold_c",	// 111
		"Level_7_2_PlaygroundStronghold_d",	// 112
		"Level_7_2_PlaygroundStronghold_e",	// 113
		"Level_7_2_PlaygroundStronghold_f",	// 114
		"Level_7_2_PlaygroundStronghold_g",	// 115
		"Level_7_3_InsideTheMoon_a",	// 116
		"Level_7_3_InsideTheMoon_a2",	// 117
		"Level_7_3_InsideTheMoon_b",	// 118
		"Level_7_3_InsideTheMoon_c",	// 119
	};
	/// <summary>
	/// Turning this on records the current level as the revolution anchor, falling back to the
	/// first list entry when the name is empty, and clears the revolution count.
	/// </summary>
	public bool LevelCarousel {
		get { return _levelCarousel; }
		set
		{
			if (value)
			{
				_levelCarousel = true;
				_levelCarouselBegin = MM.Get._levelManager.CurrentLevel;
				if (_levelCarouselBegin.Length <= 0)
					_levelCarouselBegin = "Level_0_0_Landing";
				_revolutions = 0;
				// Starts as already counted, so the anchor level is not scored as a revolution
				// before the carousel has left it.
				_revolutionCounted = true;

			}
			else _levelCarousel = false;
		}
	}

	string _levelCarouselBegin = string.Empty;
	bool _revolutionCounted = true;
	bool _levelCarousel = false;
	int _revolutions = 0;

	/// <summary>
	/// Number of times the carousel has come back to its anchor level since it was last switched
	/// on.
	/// </summary>
	public int Revolutions { get { return _revolutions; } }

	float _updateGCUsedTimer = 0;
	struct Error {
        public string errorText;
        public string stackTrace;
        public LogType errorType;
    }
    List<Error> _errorLogs = new List<Error>(); // queue of errors to log for UI
    PidUITextElement _logText = null; // element for render UI for errors
    float _logHideTime = float.NaN; // time the error box should fade out
    GUIStyle _style;

    public override void Initialize()
	{
		// Paired with the removals in OnDestroy; the GUI hook priority 1000 sets where OnRender
		// runs relative to other hooks.
		MM.Get.OnStateEntered += OnEnterGameState;
		MM.Get.OnStateLeaving += OnLeaveGameState;
		MM.Get.OnLevelEntered += OnLevelEnteredCallback;
		MM.Get.RegisterGUIHook(1000,OnRender);

        _style = new GUIStyle();
        // HandleLog formats its text box with this style, so an error logged before Initialize
        // would meet a null style.
        _style.font = (Font)Resources.Load("_Typefaces/PidFont Medium");
        _style.alignment = TextAnchor.UpperLeft;
	}

	public override void OnDestroy()
	{
		MM.Get.OnStateEntered -= OnEnterGameState;
		MM.Get.OnStateLeaving -= OnLeaveGameState;
		MM.Get.OnLevelEntered -= OnLevelEnteredCallback;
    }

	public override void Reset()
	{

	}
	
	public override void InternalUpdate(float t, float dt)
	{
		_updateGCUsedTimer += dt;
		// Samples only after more than 0.25 s of accumulated dt, then restarts the timer from
		// zero.
		if(_updateGCUsedTimer > 0.25f)
		{
			// Passing false reads the heap size without forcing a collection first.
			long bytes = System.GC.GetTotalMemory(false);
			if (bytes > HighestMemoryUsed)
				HighestMemoryUsed = bytes;

			_updateGCUsedTimer = 0.0f;
		}
		// handle loop levels
		if (_levelCarousel  && MM.Get.InLevel() && !MM.Get._gameManager.IsLoadingALevel && !MM.Get._gameManager.IsPaused())
		{
			// if level changed check the revolution
			if (MM.Get._levelManager.CurrentLevel == _levelCarouselBegin)
			{
				// Scores a revolution only on the first update back at the anchor after being
				// elsewhere; for example, starting at index 4, moving to 5 clears the flag, and
				// wrapping back to 4 increments the count once.
				if (!_revolutionCounted)
					_revolutions++;
				_revolutionCounted = true;
			}
			else _revolutionCounted = false;

			// go to the next level
			int nextIndex = 0;
			try
			{
				// A level not in the list gives -1, so the next index becomes (−1+1) % 120 = 0 and
				// the carousel jumps to the first entry.
				int currentIndex = _levelList.FindIndex(s => MM.Get._levelManager.CurrentLevel == s);
				nextIndex = (currentIndex + 1) % _levelList.Count;
			}
			catch(System.Exception e)
			{
				// Any exception is logged and the carousel restarts from the first list entry.
				Debug.Log(e);
				nextIndex = 0;
			}
			// Runs on every qualifying update; the IsLoadingALevel and pause checks in the
			// condition above decide when the next request may go out.
			MM.Get._gameManager.TransitionStage(_levelList[nextIndex],"DoorEntryPointStart");
		}

		bool debugAllAudioObjs = false;
		if (debugAllAudioObjs)
		{ DumpAudioObjects(); }
	}

	static void DumpAudioObjects()
	{
		// Finds every loaded AudioSource, inactive ones included, then splits them into playing
		// and stopped groups for a single log message.
		var sources = Resources.FindObjectsOfTypeAll(typeof(AudioSource))as AudioSource[];
		var playing = new List<AudioSource>();
		var stopped = new List<AudioSource>();
		foreach(var s in sources)
		{
			if (s.isPlaying) playing.Add(s);
			else stopped.Add(s);
		}
		string msg = string.Empty;
		msg += ">> PLAYING SOURCES \n";
		foreach(var p in playing)
		{
			msg += AudioSourceToString(p) + "\n";
		}
		msg += ">> STOPPED SOURCES \n";
		foreach (var st in stopped)
		{
			msg += AudioSourceToString(st) + "\n";
		}

		Debug.Log(msg);
	}

	static string AudioSourceToString(AudioSource s)
	{
		string output = string.Empty;
		// One tab-indented line per source: object name, clip name or NULL, then flags for
		// playing, enabled, active and muted, and finally volume, sample position, time in seconds
		// and priority.
		output += "\t"+s.gameObject.name + "(" + (s.clip != null ? s.clip.name : "NULL") + "):";
		output += (s.isPlaying ? "[P]" : string.Empty);
		output += (s.enabled ? "[E]" : string.Empty);
		output += (s.gameObject.active ? "[a]" : string.Empty);
		output += (s.mute ? "[M]" : string.Empty);
		output += "[V:" + s.volume + "]";
		output += "[T:" + s.timeSamples + "s]";
		output += "[L:" + s.time + "s]";
		output += "[P:" + s.priority + "]";

		return output;
	}

	void OnEnterGameState(StateMetaData meta) {
		// Pause handlers are attached on entering a state and detached on leaving it, so each
		// entered state must be left before it is entered again or the handlers are added twice.
		MM.Get._gameManager.OnPaused += OnPaused;
		MM.Get._gameManager.OnUnpaused += OnUnpaused;
	}
    void OnLeaveGameState(StateMetaData meta)
	{
		MM.Get._gameManager.OnPaused -= OnPaused;
		MM.Get._gameManager.OnUnpaused -= OnUnpaused;
    }

    void OnLevelEnteredCallback(string level)
    {
        PreviousLevel = level; // info to record how we got to the current level if something goes wrong
	}


    // store errors to render as soon as possible trap state before Unity
    void HandleLog(string logString, string stackTrace, LogType type)
	{
		// Only exceptions, asserts and errors are kept; warnings and plain logs pass through
		// untouched.
		if (type == LogType.Exception || type == LogType.Assert || type == LogType.Error)
		{
            // Exact string match, so a message with any extra text is not filtered.
            if (!ErrorExclusions.Contains(logString)) // ignore certain errors
            {
                lock (this) // make sure we aren't runing in multiple threads, because THAT would suck
                {
                    Error e;
                    e.errorText = logString;
                    e.stackTrace = stackTrace;
                    e.errorType = type;
                    // Every error is appended, but only the newest one is shown: each call
                    // replaces _logText and restarts the five-second timer.
                    _errorLogs.Add(e);
                    _logText = new PidUITextElement( // new UI info
                        new TextBoxFormatter(
                            logString + "\n***********\nStack Trace:\n***********\n" + stackTrace, 
                            _style, 
                            new Vector2(0.5f, 0.5f),
                            PidGUI.UIArea.width,
                            PidGUI.UIArea.height,
                            500.0f, // width
                            10.0f), // height
                        Color.red,
                        Vector2.zero);
                    // Centred horizontally; the vertical offset is clamped at zero so a box taller
                    // than the screen starts at the top edge.
                    _logText.Position = 
                        new Vector2(PidGUI.ScreenArea.width * 0.5f - _logText.Size.x * 0.5f,
                        Mathf.Max(0.0f,PidGUI.ScreenArea.height * 0.5f - _logText.Size.y * 0.5f));
                    _logHideTime = Time.realtimeSinceStartup + LogVisibleTime;
                }
            }
		}
	}

    /// <summary>
    /// Exact message texts that HandleLog skips entirely.
    /// </summary>
    static readonly HashSet<string> ErrorExclusions = new HashSet<string>
    {
        "Actor::updateMassFromShapes: Can't compute mass from shapes: must have at least one non-trigger shape!",
        "Unable to create broadphase entity."
    };

    // render UI
    void OnRender()
	{
		// Draws four translucent bands each 7.5% of the target resolution: full-height left and
		// right strips, then top and bottom strips spanning the 85% between them; at 1920 wide the
		// side strips are 144 px.
		if(EditorInterface.Get._layerText) // draw a rect around the border of the screen for region display
		{
			for(int i = 0; i < 4; ++i)
			{
				Rect b = new Rect();
				if(i < 2)
					b = new Rect(i == 0 ? 0 : PidGUI.TargetResolution.x - PidGUI.TargetResolution.x * 0.075f,0,PidGUI.TargetResolution.x * 0.075f, PidGUI.TargetResolution.y);
				else
					b = new Rect(PidGUI.TargetResolution.x * 0.075f,i == 2 ? 0 : PidGUI.TargetResolution.y - PidGUI.TargetResolution.y * 0.075f, PidGUI.TargetResolution.x - PidGUI.TargetResolution.x * 0.15f, PidGUI.TargetResolution.y * 0.075f);
				PidGUI.DrawRect(b, new Color(1.0f,1.0f,1.0f,0.25f) );
			}
		}
        lock (this) // if we have an error to render do so
        {
            if (_logText != null)
            {
                // _logHideTime is NaN only while _logText is null, so this comparison runs only
                // after an error has set a real time.
                if (_logHideTime < Time.realtimeSinceStartup) // display time's up, so remove element
                {
                    _logHideTime = float.NaN;
                    _logText = null;
                }
                else
                {
                    // Remaining time over 5 s times 2, clamped: alpha stays 1 until 2.5 s remain,
                    // then falls; at 1.25 s it is 0.5, squared to 0.25, which speeds the fade at
                    // the end.
                    float alpha = Mathf.Clamp01((_logHideTime - Time.realtimeSinceStartup) / LogVisibleTime * 2.0f);
                    alpha *= alpha;
                    // A white veil fades together with the dark red text.
                    PidGUI.DrawRect(PidGUI.ScreenArea, new Color(1, 1, 1, alpha));
                    _logText.Tint = new Color(0.5f, 0.0f, 0.0f, alpha);
                    _logText.Render();
                }
            }
        }
	}

	void OnPaused()
	{
	}

	void OnUnpaused()
	{
		
	}
}
