/*
 * Switches ambience and music through the shared audio manager when an activate or deactivate
 * event arrives, or when the current camera's player crosses this object's local X axis. Awake
 * builds a box from the collider. Update tests the player against that box each frame and compares
 * the sign of the player's local X with its value on the last overlapping frame, calling PlayRight
 * for a move to the positive side and PlayLeft for the negative side. With _onStartup set and a
 * collider present, Start instead applies one side once if player 0 already overlaps, then
 * destroys the object.
 */
using System;using System.Linq;using System.Collections;using System.IO;using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Object=UnityEngine.Object;
using Ionic.Zlib;
using GZipStream=Ionic.Zlib.GZipStream;
using CompressionMode=Ionic.Zlib.CompressionMode;


public class AmbienceAudio : CollisionBehavior, ICollisionBehaviour
{
	public AudioClip _leftAmbianceClip;
	public AudioClip _rightAmbianceClip;
	public AudioClip _leftMusicClip;
	public AudioClip _leftMusicClipLoop;
	public AudioClip _rightMusicClip;
	public AudioClip _rightMusicClipLoop;
	bool _player;
	/// <summary>
	/// Starts at +infinity, but it is overwritten on the first overlapping frame before any sign
	/// comparison, so this starting value never causes a switch.
	/// </summary>
	float _lastPlayerX = float.PositiveInfinity;
	[HideInInspector]
	public BVAABB _aabb;
	public bool _onStartup = true;
	public float _interpolationTime = 3.0f;
	public bool _turnOffMusic;
	public bool _replayMusic;
	public bool _turnOffAmbience;
	public bool _replayAmbience;

	void Awake()
	{
		// Without a collider _aabb stays null and Update returns at once, so the object then
		// reacts only to OnActivateEvent or direct calls.
		if (!collider)
			return;
		
		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_aabb._extents = collider.bounds.extents;
	}

	/// <summary>
	/// Activate maps to the left side and Deactivate to the right; other event types are ignored.
	/// </summary>
	public void OnActivateEvent(EventAction ea)
    {
        if (ea.eventType == EventAction.EventActionType.Activate)
		{
			PlayLeft();
		}
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
		{
			PlayRight();
		}
    }

	public override void Start()
	{
		if (!_onStartup)
		{
			// The box was already built in Awake, so removing the collider here still leaves the
			// crossing test in Update working.
			if (gameObject.collider)
				Destroy(gameObject.collider); // no collider stuff
		}
		else
		{
			if (gameObject.collider)
			{
				if (MM.Get._playerManager.GetPlayer(0) != null)
			    {
					if (MM.Get._playerManager.GetPlayer(0)._aabb.Intersects(_aabb))
				    {
						// Right-side clips take precedence over left-side ones, and the turn-off
						// flags apply only when neither side has a clip.
						if (_rightAmbianceClip)
							MM.Get._audioManager.PlayAndTurnOff(_rightAmbianceClip, _interpolationTime, _replayAmbience);
						else if (_leftAmbianceClip)
							MM.Get._audioManager.PlayAndTurnOff(_leftAmbianceClip, _interpolationTime, _replayAmbience);
						else if (_turnOffAmbience)
							MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, _interpolationTime);

						if (_rightMusicClip)
							MM.Get._audioManager.PlayMusic(_rightMusicClip, _rightMusicClipLoop, _interpolationTime, _replayMusic);
						else if (_leftMusicClip)
							MM.Get._audioManager.PlayMusic(_leftMusicClip, _leftMusicClipLoop, _interpolationTime, _replayMusic);
						else if (_turnOffMusic)
							MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, _interpolationTime);
				    }
			    }

				// Destroyed whether or not the player overlapped, so a startup trigger fires at
				// most once.
				Destroy(gameObject);
			}
		}
	}

	public override void Update()
	{
		if (PidTimer._isPaused || _aabb == null)
			return;

		PlayerBase player = MM.Get._playerManager.GetPlayer(MM.Get._gameManager.CurrentCameraController);
		if (player == null)
			return;

		if (_aabb.Intersects(player._aabb))
		{
			float localPlayerX = transform.InverseTransformPoint(player._position).x;
			
			// On the first overlapping frame the previous X is seeded with the current one, so
			// entering the box never counts as a crossing; only a sign change while inside does.
			if (!_player)
			{
				_lastPlayerX = localPlayerX;
			}

			// Example: previous X -0.2 and current 0.1 give signs -1 and 1, and current is at
			// least 0, so PlayRight runs. Mathf.Sign(0) is 1, so exactly 0 counts as the right
			// side.
			if (Mathf.Sign(localPlayerX) != Mathf.Sign(_lastPlayerX))
			{
				if (localPlayerX >= 0.0f)
				{
					PlayRight();
				}
				else
				{
					PlayLeft();
				}
			}

			_player = true;
			_lastPlayerX = localPlayerX;
		}
		else
		{
			// Clearing the flag makes the next entry re-seed _lastPlayerX.
			_player = false;
		}
	}

	/// <summary>
	/// Ambience and music are decided separately. A clip for this side plays with a fade of
	/// _interpolationTime; otherwise the matching turn-off flag fades that category out; otherwise
	/// that category is left as it is.
	/// </summary>
	public void PlayRight()
	{
		if (_rightAmbianceClip)
			MM.Get._audioManager.PlayAndTurnOff(_rightAmbianceClip, _interpolationTime, _replayAmbience);
		else if (_turnOffAmbience)
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, _interpolationTime);

		if (_rightMusicClip)
			MM.Get._audioManager.PlayMusic(_rightMusicClip, _rightMusicClipLoop, _interpolationTime, _replayMusic);
		else if (_turnOffMusic)
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, _interpolationTime);
	}

	public void PlayLeft() 
	{
		if (_leftAmbianceClip)
			MM.Get._audioManager.PlayAndTurnOff(_leftAmbianceClip, _interpolationTime, _replayAmbience);
		else if (_turnOffAmbience)
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, _interpolationTime);

		if (_leftMusicClip)
			MM.Get._audioManager.PlayMusic(_leftMusicClip, _leftMusicClipLoop, _interpolationTime, _replayMusic);
		else if (_turnOffMusic)
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, _interpolationTime);
	}

	void OnDrawGizmos()
	{
		// Drawn only for crossing triggers, not startup ones, and only while the editor audio
		// toggle is on: a vertical line the object's height and a half-width line toward the right
		// side.
		if (!EditorInterface.Get._audio || _onStartup) 
			return;

		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position + transform.up * transform.localScale.y * 0.5f, transform.position - transform.up * transform.localScale.y * 0.5f);
		Gizmos.DrawLine(transform.position, transform.position + transform.right * transform.localScale.x * 0.5f);
	}

    public CollisionBehavior.Type _type
    {
        // Reports no collision type, and OnTouch is empty, so collisions have no effect here.
        get { return Type.noType; }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
    }
}
