/*
 * Shows a stretched aiming line between two points and fades it in and out. SetAim places the
 * object at the midpoint, turns it toward the end within the XY plane, and scales the _Middle
 * child to the distance between the points. SetActive sets a fade goal. Update moves alpha toward
 * that goal at 6 per second and writes it to the material's _MainColor, hiding the object once it
 * has fully faded out.
 */
using UnityEngine;
using System;

public class SlingshotAim:PidBehaviour
{
	public bool _challenge;
	
	Transform _start, _middle, _end;
	float _alpha = 0;
	float _goal = 0;
	bool _fade = true;
	
	public void Awake()
	{
		_middle = transform.Find("_Middle");
	}
	
	public void SetActive(bool a)
	{
		bool wasActive = gameObject.active;
		
		// Activating fades in, showing the object if it was hidden; deactivating just sets the goal,
		// and Update hides the object once alpha reaches 0.
		if(a)
		{
			_goal = 1.0f;
			if(!wasActive) gameObject.SetActiveRecursively(true);
		}
		else if(!a)
		{
			_goal = 0.0f;
		}
	}
	
	public void SetAim(Vector3 start, Vector3 end)
	{		
	    transform.position = Vector3.Lerp(start,end,0.5f);
	    transform.right = Vector3.Normalize(end - start);
		
	    Vector3 euler = transform.eulerAngles;
	    euler.y = 0;
	    transform.eulerAngles = euler;
		
	    Vector3 scale = _middle.localScale;
	    scale.x = Vector3.Distance(start, end);
		_middle.localScale = scale;
		
		if(!_challenge)
		{
			// The texture repeats once per two units of length, so it tiles instead of stretching.
			_middle.renderer.material.mainTextureScale = new Vector2(scale.x*0.5f, 1.0f);
		}
	}
	
	public override void Update()
	{
		if(PidTimer._isPaused)
		{
			return;
		}
		
	    float dt = PidTimer._deltaTime;
        
		if(_fade)
		{
			_alpha = Mathf.MoveTowards(_alpha, _goal, dt*6);
		}
        
		SetAlpha(_alpha);
		
		//FadeOut complete, disable
        if(_goal == 0 && _alpha == 0)
        {
            gameObject.SetActiveRecursively(false);
        }
	}
	
	public void SetAlpha(float a)
	{
		Color c = new Color(1f, 1f, 1f, a);
		_middle.renderer.material.SetColor("_MainColor", c);
	}
}
