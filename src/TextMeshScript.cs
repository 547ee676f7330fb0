/*
 * Shows a message on a TextMesh, either typed out one character at a time or faded in whole, then
 * waits and fades it out. StartShowText builds a ScriptQueue of update and wait events and returns
 * it to be run. The iterators share _charCount, _displayText and the renderer material's colour,
 * and each fade leaves the alpha at 1 when it finishes.
 */
using UnityEngine;
using System.Collections;

public class TextMeshScript : MonoBehaviour {
	
	private ScriptQueue _script = null;
	private int _charCount = 0;
	
	
	TextMesh _guiText = null;
	Renderer _guiRenderer = null;

	private string _text = "Up here is the attic, but I\nadvice you to stay out of sight.\nThe people that used to live here\nstill walk the halls,and they dont\nlike visitors.";
	private string _displayText = "";
	
	/// <summary>
	/// Cleared when typing or fading in finishes, so it already reads false during the wait and
	/// fade-out.
	/// </summary>
	private bool _active = false;
	
	private PlayerBase _player = null;
	
	void Start () {
		_guiText = this.GetComponent<TextMesh>();
		_guiRenderer = this.GetComponent<MeshRenderer>();
		this.Disable();
	}
	
	private System.Collections.IEnumerable UpdateChars() {
		
		_charCount = 0;
		_displayText = "";
		_guiText.text = _displayText;
		_guiRenderer.enabled = true;
		
		while (_charCount < _text.Length){
			
			// One character every 1/40 s, so a 120-character message takes 3 s to type.
			yield return new WaitSecondsEvent(1f/40f);
			
			_charCount++;
			
			if (_player != null && _player.GetInput().GetButton(InputLayout.Button.INTERACT)){
			
				// Holding the interact button shows the rest of the text at once.
				_charCount = _text.Length;
			}
			
			_displayText = _text.Substring(0, _charCount);
			_guiText.text = _displayText;
		}
		_active = false;
	}
	
	private System.Collections.IEnumerable UpdateFadeOut() {
		
		Color color = this.renderer.material.color;
		
		while (color.a > 0.001f) {
			// Alpha falls at 4 per second, so going from fully opaque to hidden takes about 0.25
			// s.
			color.a = Mathf.Clamp(color.a - (4f * PidTimer._deltaTime), 0.0f, 1f);
			this.renderer.material.color = color;
			yield return new ContinueEvent();
		}
		
		// Alpha is reset to 1 after the renderer is hidden, so the next typed message appears
		// opaque.
		color.a = 1f;
		this.renderer.material.color = color;
		_guiRenderer.enabled = false;
		
		_guiText.text = "";
	}
	
	private System.Collections.IEnumerable UpdateFadeIn() {
		
		_guiRenderer.enabled = true;
		Color color = this.renderer.material.color;
		color.a = 0.0f;
		
		
		
		while (color.a < (1 - (0.01f))) {
			color.a = Mathf.Clamp(color.a + (4f * PidTimer._deltaTime), 0.0f, 1f);
			this.renderer.material.color = color;
			yield return new ContinueEvent();
		}
		
		color.a = 1f;
		this.renderer.material.color = color;
		_active = false;
	}
	
	public bool Active () {
		return _active;
	}
	
	public ScriptEvent StartShowText (string text,  int flag, PlayerBase player) {
		// The default wait before fading out is 2 seconds.
		return StartShowText(text, flag, player, 2f);
	}
	
	public ScriptEvent StartShowText (string text,  int flag, PlayerBase player, float waitTime) {
		
		_active = true;
		_player = player;
		_text = text;
		
		// flag 0 types the text out, flag 1 fades it in whole; any other value returns null and
		// builds no queue.
		if (flag == 0) {
			
			_script = new ScriptQueue();
			_script.Enqueue(new UpdateEvent(UpdateChars()));
			_script.Enqueue(new WaitSecondsEvent(waitTime));
			_script.Enqueue(new UpdateEvent(UpdateFadeOut()));
			return _script;
			
		}else if (flag == 1) {
			
			_guiText.text = _text;
			_script = new ScriptQueue();
			_script.Enqueue(new UpdateEvent(UpdateFadeIn()));
			_script.Enqueue(new WaitSecondsEvent(waitTime));
			_script.Enqueue(new UpdateEvent(UpdateFadeOut()));
			return _script;
		}
		return null;
	}
	
	public UpdateEvent StartHideText () {
		
		return new UpdateEvent(UpdateFadeOut());
	}
	
	public void Disable() {
	
		if (this._script != null) {
			// Resetting the running queue stops any typing or fade still in progress before the
			// text is hidden.
			this._script.Reset();
		}
		
		_guiRenderer.enabled = false;
		_guiText.text = "";
	}
	
	void Update () {
		
	}
}
