using UnityEngine;


/**
 * Base class of Interctable objects (i.e. elevators, switches). 
 */ 
public class InteractableObject : PidBehaviour
{
	public enum InteractionType
	{
		None,
		Talk,
		Hide,
		ChangeDepth,
		Activate,		// Can be used for activating "stuff"
		Carry,
		Use,
	};

	
	protected BVAABB			_aabb;
	public float				_xOffset;

	public float				_size = 1.0f;
	protected Vector3			_positionOffset = Vector3.zero;
	
	protected GUIWorldScript	_guiObject;
	
	/// <summary>
	/// One slot per player, indexed by _playerNum, so _playerNum must be 0 or 1.
	/// </summary>
	protected bool[]			_inUseBy = new bool[2];
	protected bool				_active;

	protected bool				_forceShowGUI;
	private bool				_sDisabled = false;
	
	// Handle disabling from subclasses
	protected bool _disabled
	{
		get
		{
			return _sDisabled;
		}

		// Setting true also pulls this object from every player's list and hides the prompt at
		// once.
		set
		{
			_sDisabled = value;
			if (_sDisabled)
			{
				// Remove this object from every player
				foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
				{
					pb.PopInteractableObject(this);
					if(_guiObject != null) _guiObject.Hide();
				}
			}
		}
	}

	
	public virtual int Priority ()
	{
		return 0;
	}	
	
	public virtual bool CanInteract (PlayerBase p)
	{
		return !InUse();
	}

	
	public override void	Start()
	{
		_aabb = new BVAABB();
		_aabb._position = transform.position + _positionOffset;
		// _size is the full width, so the extents are half of it.
		_aabb._extents = Vector3.one * 0.5f * _size;
		Transform t = transform.Find("InteractGUIObject");
		if (t != null)
		{
			_guiObject = t.GetComponent<GUIWorldScript>();
		}
		else
		{
			Debug.Log("No guiObject found! " + gameObject.name);
		}
		if(_guiObject != null) _guiObject.Hide();
	}
	
	public override void	Update()
	{
		// While paused, nothing moves and no players are searched.
		if (PidTimer._isPaused)
			return;
		
		// Refreshed every frame so moving objects keep their interaction box in place.
		_aabb._position = transform.position + _positionOffset;
		
		if (_active)
		{
			UpdateActive();
		}
		
		if (!_disabled)
			SearchPlayers();
		else
		{
			foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
            {
				if (pb.CheckInteractableObject(this))
				{
					pb.PopInteractableObject(this);					
				}
			}
		}
	}	
	
	
	public void SetInteractCollision()
	{
		Transform t = transform.Find("InteractCollision");
		
		if (t)
		{
			// Overrides the offset and extents with the "InteractCollision" child's box; depth is
			// fixed at 1.5 each side.
			_positionOffset = t.parent.localToWorldMatrix * t.localPosition;
			_aabb._extents = new Vector3(t.localScale.x / 2, t.localScale.y / 2, 1.5f);
			_aabb._position = t.position;
		}
	}
	
	// Draw the boundaries in the editor
	void OnDrawGizmosSelected()
	{
		if (_aabb != null && EditorInterface.Get._layerCollision)
			Gizmos.DrawCube(_aabb._position, _aabb._extents * 2);
	}
	
	// And the minimal size ingame
	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(transform.position, Vector3.one*_size);
	}
	
	public Vector3	GetPosition()
	{
		return _aabb._position;
	}
	
	// Draw the boundaries in the game
	void OnGUI()
	{
		if (EditorInterface.Get._layerCollision && _aabb != null)
		{
			_aabb.RenderWireframe(Color.blue);
		}
	}	
	
	// Does any player use this?
	public bool InUse ()
	{
		// A disabled object reports itself as in use, which blocks CanInteract.
		if (_disabled) return true;
		
		foreach (bool b in _inUseBy)	
			if (b)	
				return true;
		return false;
	}
	
	// Does this player use it?
	public bool InUse (PlayerBase p)
	{
		if (_disabled) return true;
		
		return _inUseBy[p._playerNum];
	}
	
	public void SetNotInUse ()
	{
		for (int i = 0; i < _inUseBy.Length; i++)
			_inUseBy[i] = false;
	}
	
	public virtual void SetInUse (PlayerBase pb, bool value)
	{
		_inUseBy[pb._playerNum] = value;
	}
	
	public virtual void SearchPlayers ()
	{
		// Only the last player visited decides whether the prompt shows, since each visit
		// overwrites this flag.
		bool bisMostImportant = false;
		
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			// You cannot... no, you shouldn't be allowed to use this right now
			if (CanInteract(pb) == false)
				continue;
			
			// Players must be on the ground and overlapping; leaving either state removes the
			// object from their list.
			if (pb.IsOnGround() && pb._aabb.Intersects(_aabb))
			{
				// Player intersects it, is he on ground, and not currently trying to do anything?
				// Then push it, unless its already there
				if (!pb.IsInteracting())
				{
					if (!pb.CheckInteractableObject(this))					
						pb.PushInteractableObject(this);

					bisMostImportant = pb.CheckIsHighestPriorityInteractableObject(this) && pb.IsCanInteract();					
				}

			}
			else if (pb.CheckInteractableObject(this))
			{
				// Player does not intersect, pop
				pb.PopInteractableObject( this );
			}
		}

		if (_guiObject != null)
		{
			if (bisMostImportant || _forceShowGUI)
				_guiObject.Show();
			else
				_guiObject.Hide();
		}
	}
	
	public virtual void OnDisable()
	{
		// OnDisable also runs in the editor, where there are no players.
		if (Application.isPlaying)
		{
			// Force players to pop when the object is disabled before the interaction is ended
			foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
			{
				if (pb.CheckInteractableObject(this))
					pb.PopInteractableObject( this );
			}
		}
	}
	
	public float getXpos()
	{
		return transform.position.x + _xOffset;
	}
	
	
	
// Functionality referred to by PlayerBase

	// Can you abort the interaction with this key?
	public virtual bool CanAbort ()
	{
		return true;
	}
	
	// Do something on input. Returns "true" if an interaction was valid, "false" if not (I.e. player isn't allowed in lift)
	public virtual bool Interact (PlayerBase p)
	{
		return true;
	}
	
	// The player aborted the interaction
	public virtual void Abort (PlayerBase pb)
	{
	}
	
	protected virtual void UpdateActive ()
	{
	}
	
	public virtual InteractionType GetInteractionType ()
	{
		return InteractionType.None;
	}
	
}
