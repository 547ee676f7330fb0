/*
 * Drives a screen-space black hole shader on the current camera and kills players who come too
 * close to its centre. Each unpaused frame it measures the on-screen distance from the hole to a
 * size-controlling transform. It scales that distance by a visibility factor that FadeOut can
 * shrink and offsets every shader radius by the result. While _active is set, the same distance
 * plus _deathOffset is the kill radius.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlackHoleController : MonoBehaviour, IInstanceReferencee
{
	public Transform _sizeControllingTransform = null;
    public Shader _backHoleShader;
    PidBlackHole _blackHole;
	public float _baseOffset = -200.0f;
	public float _distortMin = 250.0f;
	public float _distortMax = 500.0f;
	public float _distortPower = .10f;
	public Vector2 _distortScaleA = new Vector2(1.0f,1.0f);
	public Vector2 _distortScaleB = new Vector2(50.0f,50.0f);
	public float _schwarzschildMin = 200.0f;
	public float _schwarzschildMax = 600.0f;
	public float _schwarzschildPower = 2.0f;
	public float _twistSpeed = 1.0f;
	public float _twistFactor = 300.0f;
	public float _twistMin = 200.0f;
	public float _twistMax = 400.0f;
	public float _twistPower = 0.5f;
	public float _pullMin = 220.0f;
	public float _pullMax = 300.0f;
	public float _pullPower = 3.0f;
	public float _deathOffset = 200.0f;

	public bool _active = true;

	private float _visibleAmount = 1.0f;
	/// <summary>
	/// NaN means no fade. Once FadeOut sets a duration, visibility falls from its current value to
	/// 0 over that many seconds.
	/// </summary>
	private float _fadeOutTime = float.NaN;

	public void FadeOut(float time)
	{
		_fadeOutTime = time;
	}

	void Start()
	{
        if (_blackHole == null)
        {
            var cam = MM.Get._cameraManager.GetCurrentCamera();
            _blackHole = cam.AttachBlackHoleShader(_backHoleShader);
        }
	}

    void OnEnabled()
    {
        Update();
    }

	void Update()
    {
        if (MM.Get._gameManager.IsPaused())
            return;

		if(!float.IsNaN(_fadeOutTime))
			_visibleAmount = Mathf.Clamp01(_visibleAmount - PidTimer._deltaTime/_fadeOutTime);
		else
			_visibleAmount = 1.0f;

		// Example: with the size transform 300 px from the centre, full visibility and _baseOffset
		// -200, scalingDistance is 100. Distortion then spans 350 to 600 px and players within 300
		// px die. At half visibility it becomes -50.
		var scalingDistance = (PidGUI.WorldToScreenPoint(_sizeControllingTransform.position) - PidGUI.WorldToScreenPoint(transform.position)).magnitude * _visibleAmount + _baseOffset;
        _blackHole._blackHoleOffset = PidGUI.WorldToScreenPoint(transform.position);

        _blackHole._blackHoleDistortMin = scalingDistance + _distortMin;
        _blackHole._blackHoleDistortMax = scalingDistance + _distortMax;
		_blackHole._blackHoleDistortPower = _distortPower;
		_blackHole._noiseScaleA = _distortScaleA;
		_blackHole._noiseScaleB = _distortScaleB;
		
		// The inner Schwarzschild radius gets 0 to 50 px of fresh random jitter every frame.
		_blackHole._blackHoleSchwarzschildMin = scalingDistance + _schwarzschildMin + UnityEngine.Random.Range(0.0f, 50.0f);
		_blackHole._blackHoleSchwarzschildMax = scalingDistance + _schwarzschildMax;
		_blackHole._blackHoleSchwarzschildPower = _schwarzschildPower;

	    _blackHole._blackHoleTwistMax = scalingDistance + _twistMax;
	    _blackHole._blackHoleTwistMin = scalingDistance + _twistMin;
	    _blackHole._blackHoleTwistPower = _twistPower;
	    _blackHole._blackHoleTwistSpeed = _twistSpeed;
	    _blackHole._blackHoleTwistFactor = _twistFactor;

		_blackHole._blackHolePullMin = scalingDistance + _pullMin;
		_blackHole._blackHolePullMax = scalingDistance + _pullMax;
		_blackHole._blackHolePullPower = _pullPower;

		if(!_active)
			return;

		// Loops over a copy, so the loop does not walk the manager's own collection while Die is
		// called on its players.
		var players = new List<PlayerBase>(MM.Get._playerManager.GetPlayers());
		foreach(var player in players)
		{
			var distance = (PidGUI.WorldToScreenPoint(player._position) - PidGUI.WorldToScreenPoint(transform.position)).magnitude;
			if(distance < scalingDistance + _deathOffset)
			{
				// Immortal mode only adds a log message here; the player is killed either way.
				if(EditorInterface.Get._isImmortal)
					Debug.Log("Back Hole says: NOM NOM NOM!");

                player.Die(false);
			}
		}
	}

    public void ResolveReferences()
    {
        _sizeControllingTransform = ActivationControl.ResolveReference(_sizeControllingTransform);
    }
}
