/*
 * Switches its children on and off like a light while any player overlaps its trigger boxes. Awake
 * turns the box colliders under _Collision into 2D rectangles and discards the colliders. Update
 * tests each player's collider against those rectangles and turns entering and leaving into
 * activate and deactivate events. It also moves a timer toward 1 or 0 at 1.5 per second,
 * flickering the children while the timer moves. With _saveLight, a lit switch sets a game-state
 * flag keyed by level and object name, and Start reads that flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightSwitchTrigger : PidBehaviour
{
	private struct Bounds
	{
		public Vector2 _min;
		public Vector2 _max;
	}
	
	public bool _saveLight = false;
	private int _numPlayers = 0;
	private int _count = 0;
	private float _timer = 0.0f;

	private Bounds[] _bounds;

	public AudioClip _turnOnSound;
	public AudioClip _turnOffSound;

	public AudioClip _idleLoopSound;
	private AudioObject _idleObject;

	public void Awake()
	{
		Transform bounds = transform.Find("_Collision");
		if(bounds != null)
		{
			List<Bounds> b = new List<Bounds>();

			// Index -1 takes the collider on _Collision itself, then each child's.
			for (int i = -1; i < bounds.GetChildCount(); i++) 
			{
				BoxCollider box = i == -1 ? bounds.GetComponent<BoxCollider>() : bounds.GetChild(i).GetComponent<BoxCollider>();
				if(box != null)
				{
					Bounds bb = new Bounds();
					// Rectangles come from world bounds once, so they do not follow later movement
					// of the switch.
					bb._min.x = box.bounds.center.x - box.bounds.extents.x;
					bb._min.y = box.bounds.center.y - box.bounds.extents.y;
					bb._max.x = box.bounds.center.x + box.bounds.extents.x;
					bb._max.y = box.bounds.center.y + box.bounds.extents.y;
					b.Add(bb);
				}
			}
			Destroy(bounds.gameObject);
			_bounds = b.ToArray();
		}
	}

	public override void Start()
	{
		if(!MM.Get._gameState.GetFlag(MM.Get._levelManager.CurrentLevel + gameObject.name))
		{
			SetActive(false);
		}
		else
		{
			_timer = 1.0f;
		}
	}

	private void SetActive(bool active)
	{
		// Children whose ActivationControl has _deactivateMonoBehavior are switched through it
		// rather than through their active flag.
		foreach(Transform child in transform)
		{
			if(child != transform)
			{
				ActivationControl ac = child.GetComponent<ActivationControl>();
				if(ac != null && ac._deactivateMonoBehavior)
				{
					if(active)
					{
						ac.SetMinDeactivationTime(30);
						ac._disableAutoActivate = false;
					}
					else
					{
						ac._disableAutoActivate = true;
						ac.CheckRange();
					}
				}
				else
				{
					child.gameObject.active = active;
				}
			}
		}
	}

	public void OnActivateEvent(EventAction ea)
	{
		if(ea.eventType == EventAction.EventActionType.Activate)
		{
			_count++;
		}
		else if(ea.eventType == EventAction.EventActionType.Deactivate)
		{
			_count--;
		}
		
		if(_count == 0)
		{
			// Going dark starts the fade from at most halfway.
			_timer = Mathf.Min(_timer, 0.5f);
		}
		else if(_count > 0 && _saveLight)
		{
			MM.Get._gameState.SetFlag(MM.Get._levelManager.CurrentLevel + gameObject.name, true);
		}

		if(_turnOnSound)
		{
			// Sounds play only when the count changes from 0 to 1 or from 1 to 0.
			if(_count == 1)
			{
				MM.Get._audioManager.PlaySound(_turnOnSound, false, transform.position);
				_idleObject = MM.Get._audioManager.PlaySound(_idleLoopSound, true, transform.position);
			}
			else if(_count == 0)
			{
				MM.Get._audioManager.PlaySound(_turnOffSound, false, transform.position);
				AudioObject.Release(ref _idleObject);
			}
		}
	}
	
	public override void Update()
	{
		if(PidTimer._isPaused)
			return;

		int players = 0;
		
		if(_bounds != null)
		{
			foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers())
			{
				foreach (Bounds b in _bounds)
				{
					Collider c = pb._boxCollider;
					if(c != null)
					{
						if (c.bounds.max.x > b._min.x)
						{
							if (c.bounds.min.x < b._max.x)
							{
								if (c.bounds.max.y > b._min.y)
								{
									if (c.bounds.min.y < b._max.y)
									{
										// Overlaps are counted per player and rectangle, so only
										// zero versus nonzero matters.
										players++;
									}
								}
							}
						}			
					}
				}
			}
		}

		if(players > 0 && _numPlayers == 0)
		{
			OnActivateEvent(new EventAction(EventAction.EventActionType.Activate));
		}
		else if(players == 0 && _numPlayers > 0)
		{
			OnActivateEvent(new EventAction(EventAction.EventActionType.Deactivate));
		}
		
		_numPlayers = players;

		// Nothing is done once the timer sits at the end that matches the current state.
		if(_count == 0 && _timer == 0 || _count > 0 && _timer == 1)
			return;

		_timer = Mathf.Clamp( _timer + (_count > 0 ? PidTimer._deltaTime : -PidTimer._deltaTime) * 1.5f, 0.0f, 1.0f);

		// Flicker test: at timer 1 the remainder 0 is below 0.125, so the light is on. At 0.4 the
		// remainder 0.15 exceeds 0.05, so it is off. At 0 it is off.
		SetActive(_timer % 0.25f < _timer * 0.125f);
	}
}
