using UnityEngine;

public class GUIWorldScript : MonoBehaviour
{
	public	float	_maxAlpha = 1;
	float			_scale = 0.75f;
	AudioClip		_popupSound;
	
	bool			_show;
	DialogManager.PromptBox _promptBox;

	void Start() 
	{
		_promptBox = new DialogManager.PromptBox();
		_promptBox._alpha = 0;
		_promptBox._scale = _scale;
		_promptBox._texture = MenuManager.GetButtonTexture("[img_interact]");
		_promptBox._worldPos = gameObject.transform.position;
		
		_popupSound = (AudioClip)Resources.Load("Sounds/interact_Y_GUI");
	}
	
	public void Show() 
	{
		//if show switches to true from false then play the popup sound
		//don't want that hundreds of time a second when the sound has to play.
		//will reset when hidden
		if(!_show)
			if(_popupSound)
				MM.Get._audioManager.PlaySound(_popupSound, false);
		
		_show = true;
	}
	
	public void Hide() { _show = false; }
	public bool IsShowing() { return _show; }
	
	public void Update() 
	{
		// Alpha fades at 4 per second in paused time, so a full fade to 1 takes 0.25 s and still
		// runs while the game is paused.
		if(_show)
			_promptBox._alpha = Mathf.Clamp(_promptBox._alpha + 4 * PidTimer._pausedDeltaTime, 0, _maxAlpha);
		else
			_promptBox._alpha = Mathf.Clamp(_promptBox._alpha - 4 * PidTimer._pausedDeltaTime, 0, _maxAlpha);
		
		// Prompt is submitted every frame while visible, tracking the object's current position.
		if(_promptBox._alpha > 0)
		{
			_promptBox._worldPos = gameObject.transform.position;
			MM.Get._dialogManager.AddPrompt(_promptBox);
		}
	}
}
