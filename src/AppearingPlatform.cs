/*
 * Fades a platform in or out as its active flag changes, scaling its graphics with an overshooting
 * curve. Start sets the initial state from _active. Update moves _alpha toward 1 or 0 at
 * _fadeSpeed per second and switches visibility when alpha crosses 0.4. SetFade deactivates the
 * graphics below 0.01. Activation events play the show or hide sound, depending on the new state.
 */
using UnityEngine;

public class AppearingPlatform : DynamicPlatform
{
	int	_standardLayer;
	int _disabledLayer;

	Collider[] _colliders;
	CollisionBehavior[] _cbs;

	float _alpha;
	bool _visible;
	public float _fadeSpeed = 3;

	Transform _graphics;

	public AudioClip _audioShow;
	public AudioClip _audioHide;

	// Use this for initialization
	public override void Start () 
	{
		_standardLayer = LayerMask.NameToLayer("Dynamic");
		_disabledLayer = LayerMask.NameToLayer("Default");

		_colliders = transform.FindChild("_ScaleMe/_Collision").GetComponentsInChildren<Collider>();
		_cbs = GetComponentsInChildren<CollisionBehavior>();
		_graphics = transform.Find("_ScaleMe/_Graphics");

		if(_active)
		{
			_alpha = 1.0f;
			SetVisible(true);
		}
		else
		{
			_alpha = 0.0f;
			SetVisible(false);
		}

		SetFade(_alpha);
	}

	void SetVisible(bool b)
	{
		// Visible platforms put their colliders and root on the Dynamic layer and hidden ones on
		// Default; hiding also sets _devourBeam on every child collision behaviour.
		int layer = b ? _standardLayer : _disabledLayer;
		_visible = b;

		foreach(Collider c in _colliders)
		{
			c.gameObject.layer = layer;
		}
		
		gameObject.layer = layer;

		foreach(CollisionBehavior cb in _cbs)
		{
			cb._devourBeam = !b;
		}

	}

	public override void OnActivateEvent(EventAction ea)
	{
		base.OnActivateEvent(ea);

		if(_active)
		{
			MM.Get._audioManager.PlaySound(_audioShow, false, transform.position);
		}
		else
		{
			MM.Get._audioManager.PlaySound(_audioHide, false, transform.position);
		}
	}
	
	// Update is called once per frame
	public override void Update () 
	{
		float dt = PidTimer._deltaTime;

		// Clamping the target into a window around _alpha limits each step to _fadeSpeed*dt; with
		// speed 3 and dt 0.1, an alpha of 0 moves to 0.3 toward 1.
		float newA = Mathf.Clamp(_active ? 1 : 0, _alpha - _fadeSpeed*dt, _alpha + _fadeSpeed*dt);

		if(newA != _alpha)
		{
			_alpha = newA;

			if(_alpha > 0.4f &&! _visible)
			{
				SetVisible(true);
			}
			else if(_alpha <= 0.4f && _visible)
			{
				SetVisible(false);
			}


			SetFade(_alpha);
		}
	}

	float Berp(float start, float end, float value)
	{
		value =  Mathf.Clamp01(value);
		// Gives 0 at value 0 and 1 at value 1, but overshoots in between: at 0.5 it gives about
		// 1.14.
		value = (Mathf.Sin(value * Mathf.PI * (0.6f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
		return start + (end - start) * value;
	}
	
	void SetFade(float f)
	{
		bool a = f > 0.01f;
		if(_graphics.gameObject.active != a)
		{
			_graphics.gameObject.SetActiveRecursively(a);
		}
	
		_graphics.localScale = Vector3.one*Berp(0.01f, 1.0f, f); 
	}

}
