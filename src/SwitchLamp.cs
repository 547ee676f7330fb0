/*
 * Keeps a lamp lit or dark by recolouring its own material copy, and can play a toggle sound.
 * Toggle, accepted events and the flicker animation all change the state through SetLampActive.
 * Awake finds the renderer if none is assigned and shows the start state silently.
 */
using UnityEngine;

public class SwitchLamp : MonoBehaviour
{
	public bool _allowEvents;

	public Color _color = Color.white;
	public Color _offColor = Color.black;
	public bool _startLit = true;

	private bool _active;
	
	private Material _material;

	public MeshRenderer _meshRenderer;

	public AudioClip _audioToggle;

	public void Awake()
	{
		if( _meshRenderer == null )
		{
			Transform button = transform.FindChild( "button_light" );
			_meshRenderer = button.gameObject.GetComponent<MeshRenderer>();
		}
		// The renderer's material instance is kept so the lamp can be recoloured; OnDestroy
		// destroys it.
		_material = _meshRenderer.material;
		SetLampActive( _startLit, false );
	}

	public void SetLampActive( bool active, bool playSound )
	{
		_active = active;
		
		if( _material )
		{
			_material.color = (_active==true) ? _color : _offColor;
		}
		
		if( playSound )
		{
			MM.Get._audioManager.PlaySound( _audioToggle, false, transform.position );
		}
	}

	public void Toggle()
	{
		SetLampActive( !_active, true );
	}

	private float _flicker = 1;

	public void Flicker()
	{
		_flicker = -0.125f;
	}
	
	void Update()
	{
		if( PidTimer._isPaused )
		{
			return;
		}

		if( _flicker != 1 )
		{
			_flicker = Mathf.Min( _flicker + ( PidTimer._deltaTime * 2 ), 1 );
			
			// _flicker climbs from -0.125 to 1 (about 0.56 s). At 0.4, 0.525 mod 0.5 is 0.025 <
			// 0.1, so the lamp is lit. At 0.5, 0.125 < 0.125 is false, so it is dark. At 1 the
			// result is lit.
			bool flicker = ( ( _flicker + 0.125f ) % 0.5f ) < _flicker * 0.25f;
			
			bool playSound = ( flicker != _active );
			
			SetLampActive( flicker, playSound );
		}
	}

	public bool IsActive()
	{
		return _active;
	}

	public void OnActivateEvent( EventAction ea )
	{
		if( _allowEvents )
		{
			Toggle();
		}
	}

	public void OnDestroy()
	{
		Destroy( _material );
	}
}
