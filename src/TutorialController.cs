using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class handles the behaviour of the tutorial trigger. This class supports any number of dialog boxes and parses JSON files.
/// </summary>
public class TutorialController : PidBehaviour, ICollisionBehaviour {
	
	/*These define the width of the text boxes and their paddings. Larger padding is used for left and right boxes.*/
	public static int TUTORIAL_CHAR_LIMIT = 60;
	public static Vector2 PADDING = new Vector2(16.0f, 8.0f);
	public static Vector2 LARGE_PADDING = new Vector2(48.0f, 16.0f);
	
	/*The script JSON file.*/
	public TextAsset _script;
	
	/*If only active in coop.*/
	public bool _coopOnly;
	/*If only active in single player.*/
	public bool _spOnly;
	
	/*The script node is active.*/
	public bool _active = true;
	/*Sets the tutorial on enter and exit.*/
	public bool _setTutorial = true;
	/*If there's a special check for a string values.*/
	public bool _backpackTutorialHack;
	/*Total time on the screen when timed.*/
	private float _time = 10.0f;
	/*Default value when timed.*/
	private float _startTime = 10.0f;
	/*Is a timed dialog.*/
	private bool _timed;
	/*Has the tutorial been executed?*/
	private bool _executed;
	/*Opacity of the dialog box.*/
	public float _boxAlpha = 0.15f;
	/*Opacity of the shadows.*/
	public float _shadowAlpha = 1.0f;
	/*All the dialog boxes in order.*/
	private List<DialogManager.DialogBox> _boxes;
	/*Positions of the dialog boxes in order.*/
	private List<Vector2> _boxesAnchors;
	/*Index of the current dialog.*/
	private int _current;

	/*SFX for when showing up.*/
	public AudioClip _inSound;
	/*SFX for when hiding. Also cued on start.*/
	public AudioClip _outSound;
	/*Slide value.*/
	private float _lerp;
	
	/*Start the class.*/
	public override void Start () {
		// Kill self if current mode does not allow.
		if( (_coopOnly && !MM.Get._gameState.GetFlag("coop")) || (_spOnly && MM.Get._gameState.GetFlag("coop")) ) {
			// Destroying the whole game object here means base.Start never runs and the collider
			// listener is never registered, so a mode-filtered trigger leaves nothing behind.
			Destroy(this.gameObject);
			return;
		}
		
		base.Start();
		
		// You have to trigger it with a collider.
		Transform col = this.transform.Find("_Collision");
		if(col) {
			// Without a child named "_Collision" no listener is registered and OnTouch is never
			// called, so the tutorial can only start through ActivateTutorial.
			col.GetComponent<CollisionBehavior>().RegisterListner(this);
		}
	}
	
	/*This makes the script active for showing when the player touches the trigger.*/
	public void ActivateObject() {
		_active = true;
	}
	
	/*This makes the script active and starts it.*/
	public void ActivateTutorial() {
		// ReadScript runs once per execution; while _executed stays true the boxes are not
		// rebuilt, and FixedUpdate clears the flag again for untimed, non-backpack scripts.
		if(!_executed) {
			ReadScript();
		}
		_executed = true;
	}
	
	
	/*This makes the script active and starts it, from a scene.*/
	private void ActivateScene() {
		if(!_executed) {
			ReadScript();
		}
		_executed = true;
	}
	
	/*Start reading the script.*/
	public void ReadScript() {
		if(_script == null) {
			return;
		}
		
		Hashtable hash = JSON.Decode(_script.bytes);
		if(!hash.ContainsKey("script")) {
			Debug.LogError("No object named script found in JSON file.");
			return;
		}
		
		if(hash.ContainsKey("magic_backpack_hack")) {
			_backpackTutorialHack = (bool)hash["magic_backpack_hack"];
		}
		if(hash.ContainsKey("timed")) {
			_timed = (bool)hash["timed"];
		}
		if(hash.ContainsKey("time")) {
			// JSON numbers decode as double, so the value is unboxed as double before narrowing to
			// float; a direct float cast would throw.
			_time = _startTime = (float)(double)hash["time"];
		}
		
		//Format is slightly different and slower in Japanese.
		if(Localize.language == SystemLanguage.Japanese) {
			// This doubling happens after "time" is read, so Japanese always gets twice the
			// scripted or default duration, for example 10 becomes 20 seconds.
			_time = _startTime = _startTime * 2.0f;
		}
		
		_boxes = new List<DialogManager.DialogBox>();
		_boxesAnchors = new List<Vector2>();
		AddNodes(hash, "script");
	}
	
	void AddNodes(Hashtable ht, string script) {
		ArrayList scriptNodes = ht[script] as ArrayList;
		// Once a node's flag is set, parsing jumps to the node list named by "goto" and the rest
		// of the current list is skipped, though boxes already added stay.
		foreach(Hashtable curNode in scriptNodes) {
			if(curNode.ContainsKey("flag")) {
				if(MM.Get._gameState.GetFlag((string)curNode["flag"])) {
					AddNodes(ht, (string)curNode["goto"]);
					return;
				}
			}
			
			if(curNode.ContainsKey("text")) {
				string style = "tutorial style";
				if(curNode.ContainsKey("style")) {
					style = (string)curNode["style"];
				}
				
				// Both branches pass PADDING, so every box gets the same padding whatever the
				// style.
				DialogManager.DialogBox textBox = DialogManager.GetTextBox(Localize.Get((string)curNode["text"], Localize.Type.Tutorial), style, 
					TUTORIAL_CHAR_LIMIT, style == "tutorial style" ? PADDING : PADDING, false);
				textBox._color.a = _boxAlpha;
				textBox._shadowAlpha = _shadowAlpha;
				textBox._overflow = true;
				
				// Anchors are fractions of a 1280 by 720 screen, and every text node must carry
				// "x" and "y" or the lookup fails.
				Vector2 pos = new Vector2((float)(double)curNode["x"], (float)(double)curNode["y"]);
				
				_boxesAnchors.Add(pos);
				_boxes.Add(textBox);
			}
		}
	}
	
	public override void Update () {
		// Another tutorial that owns the dialog manager blocks this one, so only one tutorial that
		// sets the tutorial shows at a time.
		if(!_active || (_setTutorial && MM.Get._dialogManager.DisplayingTutorial && MM.Get._dialogManager.ActiveTutorial != this) ) {
			return;
		}
		
		// Multiplayer can overlap but the 2p can overlap too.
		if(_setTutorial && MM.Get._playerManager.GetItemBoxesCount() > 0 && MM.Get._dialogManager.ActiveTutorial && MM.Get._dialogManager.ActiveTutorial != this) {
			return;
		}
		
		if(_executed && _setTutorial) {
			MM.Get._dialogManager.ActiveTutorial = this;
			/*Check to see if the player has a bomb.*/
			if(_backpackTutorialHack) {
				bool hasBomb = false;
				foreach(PlayerBase plr in MM.Get._playerManager.GetPlayers()) {
					for(int j = 0; j < 2; j++) {
						if(plr._backpack.GetCurrentItem(j) != null && plr._backpack.GetCurrentItem(j)._type == BackpackItem.Type.Bomb) {
							hasBomb = true;
						}
					}
				}
			
				// Once any player carries a bomb in either of the two current slots, the tutorial
				// hides itself and releases ownership.
				if(hasBomb) {
					MM.Get._dialogManager.ActiveTutorial = null;
					return;
				}
			}
		}
		
		float dt = PidTimer._deltaTime;
		if(_timed && _executed) {
			_time -= dt;
			if(_time <= 0) {
				// Each timed box stays up for _startTime seconds before the next one takes its
				// place.
				_current++;
				_time = _startTime;

				//This timed dialog has expired.
				if(_current >= _boxes.Count) {
					_active = false;
					if(MM.Get._dialogManager.ActiveTutorial && MM.Get._dialogManager.ActiveTutorial == this) {
						MM.Get._dialogManager.ActiveTutorial = null;
					}
					return;
				}
			}
		}

		//Play the in sound when the boxes start showing.
		if(_executed && _lerp == 0.0f) {
			MM.Get._audioManager.PlaySound(_inSound, false);
		}
		//Play the out sound for non-timed boxes when they are hiding.
		else if(!_executed && _lerp == 1.0f && !_timed) {
			MM.Get._audioManager.PlaySound(_outSound, false);
		}

		if(_timed && _executed) {
			//Play out sound when we transit from sitting to moving.
			if(_time + dt >= 1.0f && _time < 1.0f) {
				MM.Get._audioManager.PlaySound(_outSound, false);
			}
			//Slide in, wait and slide out.
			_lerp = Mathf.Clamp01(Mathf.PingPong(_startTime - _time, _startTime * 0.5f));
		} else {
			// Untimed boxes slide in or out over one second, since dt is the step size on a 0 to 1
			// range.
			_lerp = Mathf.MoveTowards(_lerp, _executed ? 1.0f : 0.0f, dt);
		}
		
		if(_lerp == 0.0f) {
			return;
		}

		if(!_timed) {
			for(int i = 0; i < _boxes.Count; i++) {
				CreateDialogBox(_boxes[i], _boxesAnchors[i]);
			}
		}
		//Render just the current timed dialog.
		else if(_current < _boxes.Count) {
			CreateDialogBox(_boxes[_current], _boxesAnchors[_current]);
		}
	}

	//Creates and animates the dialog boxes.
	void CreateDialogBox(DialogManager.DialogBox dBox, Vector2 anchor) {
		dBox._rect.x = anchor.x * 1280.0f;
		dBox._rect.y = anchor.y * 720.0f;

		//Simple screen centering.
		if(anchor.x == 1.0f) {
			// An anchor of exactly 0 or 1 pins the box to that edge with a 43 pixel margin; any
			// other value centres the box on the anchor.
			dBox._rect.x = 1280.0f - dBox._rect.width - 43.0f;
		} else if(anchor.x == 0.0f) {
			dBox._rect.x = 43.0f;
		} else {
			dBox._rect.x -= dBox._rect.width * 0.5f;
		}

		if(anchor.y == 1.0f) {
			dBox._rect.y = 720.0f - dBox._rect.height - 43.0f;
		} else if(anchor.y == 0.0f) {
			dBox._rect.y = 43.0f;
		} else {
			dBox._rect.y -= dBox._rect.height * 0.5f;
		}

		//Simple smooth animation into place.
		if(anchor.x == 0.0f) {
			dBox._rect.x = Sinerp(-dBox._rect.width - 82.0f, dBox._rect.x, _lerp);
		} else if(anchor.x == 1.0f) {
			dBox._rect.x = Sinerp(dBox._rect.x + dBox._rect.width + 82.0f, dBox._rect.x, _lerp);
		} else if(anchor.y == 0.0f) {
			dBox._rect.y = Sinerp(-dBox._rect.height - 82.0f, dBox._rect.y, _lerp);
		} else if(anchor.y == 1.0f) {
			dBox._rect.y = Sinerp(dBox._rect.y + dBox._rect.height + 82.0f, dBox._rect.y, _lerp);
		}

		MM.Get._dialogManager.AddBox(dBox);
	}
	
	//Its because the current manager runs after this.
	void FixedUpdate() {
		// Untimed tutorials stay shown only while OnTouch keeps setting _executed, which this
		// clears on every physics step.
		if(!_timed && !_backpackTutorialHack) {
			_executed = false;
			if(MM.Get._dialogManager.ActiveTutorial && MM.Get._dialogManager.ActiveTutorial == this) {
				MM.Get._dialogManager.ActiveTutorial = null;
			}
		}
	}
    
	/*Sinusoidal ease-out interpolation.*/
	public float Sinerp(float start, float end, float value) {
		// Ease-out curve: the value 0.5 gives sin(pi/4), about 0.71 of the way.
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
	
	/*Starts the script on touch.*/
	public CollisionBehavior.Type _type {get{return CollisionBehavior.Type.noType;}}
	public void OnTouch( ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args ) 
	{
		// An expired timed tutorial ignores any further touches.
		if(_timed && _time <= 0) {
			return;
		}
		
		if( icb._type == CollisionBehavior.Type.player ) {
			if(_backpackTutorialHack && !_executed) {
				bool hasBomb = false;
				foreach(PlayerBase plr in MM.Get._playerManager.GetPlayers()) {
					// Here any acquired bomb counts, unlike Update, which only checks the two
					// current slots.
					if(plr._backpack.GetByType(BackpackItem.Type.Bomb)._isAquired) {
						hasBomb = true;
					}
				}
				
				if(!hasBomb) {
					return;
				}
			}
			
			if(!_executed) {
				ReadScript();
			}
			_executed = true;
		}
	}
	
	
	/// <summary>
	/// Node is not used by the parsing shown here.
	/// </summary>
	public class Node {
		/*literally what will appear on screen in the small text box*/
		public string[] _textOnScreen;
		
		public Rect _rect;
		
		public string _style = "tutorial style";
	}
}
