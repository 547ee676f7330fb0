/*
 * Runs a jump-counting room puzzle. Start picks one of four flags at random, sets a random jump
 * goal from three to seven, and shows that many props in the matching set, while the other sets
 * get random counts. Update tracks players inside the room box and counts each landing inside the
 * smaller guard box. It publishes the count through a game-state flag and resets the count when
 * the room empties. If the entourage door flag is already set, the props are randomised and the
 * component destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResistanceGuard : PidBehaviour, IInstanceReferencee 
{

	public Props[] _props;

	public CameraModifier _shake;
	public AudioClip _shakeSound;

	public DialogController _dialog;
	int _numberOfJumps;
	int _currentCount;

	int _hackDelay;

	[System.Serializable]
	public class Props
	{
		public GameObject[] _props;
	}

	string[] _flags = new string[]{"resistance_dynamite", "resistance_glasses", "resistance_mallets", "resistance_boots"};

	// Use this for initialization
	public override void Start () 
	{
		if(MM.Get._gameState.GetFlag("entourage_door_open"))
		{
			for(int i=0;i<_props.Length;i++)
			{
				SetProps(ref _props[i]._props, Random.Range(3,8));
			}

			Deactivate();
			return;
		}
		
		_interactingPlayers = new List<PlayerBase>();
		_grounded = new List<bool>();
		
		Collider c = transform.Find("_Collision").collider;
		Collider c2 = transform.Find("_RoomCollision").collider;
		
		
		_aabb = new BVAABB();
		_aabb._position = c.transform.position;
		_aabb._extents = c.bounds.extents;
		
		_roomAabb = new BVAABB();
		_roomAabb._position = c2.transform.position;
		_roomAabb._extents = c2.bounds.extents;
		
		// The collider objects only size the boxes, so they are destroyed once their bounds are
		// copied.
		Destroy(c.gameObject);
		Destroy(c2.gameObject);
		
		int chance = Random.Range(0, 4);
		_numberOfJumps = Random.Range (3,8);
		MM.Get._gameState.SetFlag("resistance_goal", _numberOfJumps);
		MM.Get._gameState.SetFlag("resistance_jumps", _currentCount);
		
		for(int i=0;i<_flags.Length;i++)
		{
			MM.Get._gameState.SetFlag(_flags[i], i == chance);
		}
		
		for(int i=0;i<_props.Length;i++)
		{
			if(i == chance)
			{
				SetProps(ref _props[i]._props, _numberOfJumps);
			}
			else
			{
				SetProps(ref _props[i]._props, Random.Range(3,8));
			}
		}
	}
	
	public void Deactivate()
	{
		Destroy(this);
	}

	public void ResetJumps()
	{
		_currentCount = 0;
		MM.Get._gameState.SetFlag("resistance_jumps", _currentCount);
	}
	
	void SetProps(ref GameObject[] props, int number)
	{
		List<int> allnumbers = new List<int>();
		for(int i=0;i<props.Length;i++)
		{
			allnumbers.Add(i);
		}

		// Hides props.Length - number props chosen at random: with 8 props and number 5, three are
		// hidden, and a number above the length hides none.
		for(int i=0;i<props.Length - number; i++)
		{
			int d = UnityEngine.Random.Range(0, allnumbers.Count);
			int r = allnumbers[d];
			allnumbers.RemoveAt(d);
			
			props[r].active = false;
		}
	}
	
	BVAABB _aabb;
	BVAABB _roomAabb;
	List<PlayerBase> _interactingPlayers;
	List<bool> _grounded;
	public override void Update () 
	{	
		// Counting is skipped while a dialog is active and for five more updates after it ends.
		if(PidTimer._isPaused || _dialog.DialogActive || _hackDelay > 0)
		{
			if(_dialog.DialogActive)
			{
				_hackDelay = 5;
			}
			else if(_hackDelay > 0)
			{
				_hackDelay -=1;
			}

			return;
		}
		
		foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
		{
			if(_roomAabb.Intersects(p._aabb))
			{
				if(!_interactingPlayers.Contains(p))
				{
					_interactingPlayers.Add (p);
					// _grounded stays index-aligned with _interactingPlayers and holds each
					// player's ground state from the previous update.
					_grounded.Add (p.IsOnGround());
				}
			}
			else if(_interactingPlayers.Contains(p))
			{
				for(int i=0;i<_interactingPlayers.Count;i++)
				{
					if(_interactingPlayers[i] == p)
					{
						_interactingPlayers.RemoveAt(i);
						_grounded.RemoveAt(i);
						break;
					}
				}

				if(_interactingPlayers.Count == 0)
				{
					_currentCount = 0;
					MM.Get._gameState.SetFlag("resistance_jumps", _currentCount);
				}
			}
		}
		
		for(int i=0;i<_interactingPlayers.Count;i++)
		{
			if(_interactingPlayers[i].IsOnGround())
			{
				// A jump counts only on the change from airborne to grounded while the player
				// overlaps the guard box.
				if(!_grounded[i] && _aabb.Intersects(_interactingPlayers[i]._aabb))
				{
					_shake.Trigger();
					MM.Get._audioManager.PlaySound(_shakeSound, false, transform.position);
					_currentCount++;
					MM.Get._gameState.SetFlag("resistance_jumps", _currentCount);
				}
			}

			_grounded[i] = _interactingPlayers[i].IsOnGround();
		}

	}

	public void ResolveReferences ()
	{
		_shake = ActivationControl.ResolveReference(_shake);
		_dialog = ActivationControl.ResolveReference(_dialog);
	}
}
