using UnityEngine;
using System.Collections.Generic;

/* 
 * IntelligentEnemy.cs
 * This class contains the general functionality of intelligent enemies.
 * It can be extended with specific properties, for example collision handling.
 * An intelligent enemy runs on a state machine which will take care of the AI.
*/

public abstract class IntelligentEnemy : EnemyBase
{
    private EnemyState _currentState = null;			// Pointer to the current state of the enemy
    protected EnemyStateID _currentStateID = 0;			// Keeps track of the current state id
    protected Dictionary<EnemyStateID, EnemyState> _states = null;		// Dictionary containing all possible states of the enemy, using the state ID as key
    [HideInInspector] public bool _onGround = false;	// Is the enemy on the ground
    [HideInInspector] public float _direction = 0f;		// Direction of the character
    [HideInInspector] public float _directionMesh = 0f; // used to rotate the enemy model around
    [HideInInspector] public Vector3 _speed = Vector3.zero;			// Movement speed of the enemy
    [HideInInspector] public float _fallSpeed = 0f;		// Fall speed of the enemy
    [HideInInspector] public float _rotationSpeed = 4.5f;  // How quickly we can rotate towards different directions
    [HideInInspector] public EnemyCommandState _commandState = null;	// Pointer to the command state of the enemy
    [HideInInspector] public bool _ignoreCollisions = false;	// If true ignore wall collisions
    [HideInInspector] public bool _isTurning = false;			// Is the enemy currently turning around (not in code by default.. Override and implement if desired)
    [HideInInspector] public bool _isLanding = false;			// When the enemies comes down from falling, he may land

    [HideInInspector] public float _scale = 1f;
    public GameObject _landEffect = null;			// GameObject containing the landing effect
    public LightCone _lightCone;

    [HideInInspector] public Transform _graphics = null;
    private int _deathSqueezeFrames;

    public void Awake() {
        // Average of the three local scale axes, so a uniformly scaled enemy of 2 gives 2 and a
        // non-uniform 1,2,3 also gives 2.
        _scale = (this.transform.localScale.x + this.transform.localScale.y + this.transform.localScale.z) / 3f;
    }

    /// <summary>
    /// Larger enemies move slower: a scale of 2 with a music mod of 1 returns 0.5.
    /// </summary>
    public float GetSpeedModifier() {
        return ( 1 / _scale) * MM.Get._enemyManager.GetMusicMod;
    }
 
	/*  Start
	 *  Start function called on first frame update, before update.
	*/
	public override void Start()
	{
		base.Start();
		// Initialize values
		_animation = base.animation;
		// The dictionary must exist before SetupStates, because AddState writes into it.
		_states = new Dictionary<EnemyStateID, EnemyState>();		// Create dictionary
		SetupStates();			// Create all states, register them in the dictionary
		EnemyState state;
		// The command state is optional; _commandState stays null when no state was registered
		// under CommandState.
		if (_states.TryGetValue(EnemyStateID.CommandState, out state))
		{
			_commandState = (EnemyCommandState)state;				// Set command state
		}
		// Runs after the command state lookup so actions can be attached to it.
		SetupActions();			// Create all actions for the commandstate
	}

	/*  SetStartupValues
	 *  Reinitializes the values of the enemy so objects can be writter to the cache and reused
	*/
	public override void SetStartupValues()
	{
		base.SetStartupValues();
		
		_speed = Vector3.zero;
		_fallSpeed = 0f;
		// A y rotation of 180 degrees or less faces right (1), anything above faces left (-1).
		_direction = _directionMesh = Mathf.Abs(_graphics.rotation.eulerAngles.y) <= 180 ? 1 : -1;
		SetDirectionImmediately(_direction);
		
		// Clears the state without calling Exit, so a reused object starts with no state active.
		_currentState = null;
		_currentStateID = EnemyStateID.NoState;
		_ignoreCollisions = false;
		_onGround = false;
		_isTurning = false;
		_isLanding = false;
	}

	/*  Update
	 *  Classwide update function
	*/
	public override void Update()
	{
		base.Update();
		float time = PidTimer._time;
		float delta = PidTimer._deltaTime;

		// Updates the current state of the enemy
		// This state should always have valid enemy speed values, which will be applied to the enemy's
		// speed vector, if they do not match up, the results might be unpredictable
		if (_currentStateID != EnemyStateID.NoState && _currentState != null)
		{
			// Runs before movement so the speed the state writes this frame is the speed applied
			// below.
			_currentState.Update(time, delta);
		}

		// Handle separate velocity components
		if (this._currentBeam == null)
			_aabb._position += _speed * delta * MM.Get._enemyManager.GetMusicMod; // only slow the ones that are only affected by PICO
		else
			_aabb._position += _speed * delta; // fast velocity beam
		
		// If the enemies ignores wall collisions we skip this part
		if (!_ignoreCollisions)
		{
			// Update the bounds of the enemy
			UpdateCollisionSize(time, delta);
			// Collision results are reset before the world check so nothing carries over from the
			// previous frame.
			_collision.SetStartupValues();
			// Check collisions in the world and handle them
			_collision.WorldCollision();

            if (_collision.IsGettingCrushed())
            {
                // Needs more than three crushed frames in a row before dying, so a single-frame
                // overlap does not kill; any free frame resets the count.
                if(++_deathSqueezeFrames > 3)
                    this.Kill();
            }
            else
                _deathSqueezeFrames = 0;
		}

		// Update box position
		transform.position = _aabb._position - _collision.GetOffset();
		// Update list
		updateAnimRedirects();
		// Update whether the enemy is contacting ground
		_onGround = (_collision.GetVerticalCollision() > 0f && _speed.y < float.Epsilon);
		// Ground contact only counts when not moving upward, so a jump leaving the floor is not
		// cancelled.
		if (_onGround)
			_speed.y = 0f;

		// If mesh is not active, don't move
		if (!_graphics.gameObject.active)
			_speed = Vector3.zero;
	
		if (EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe(_onGround ? Color.green : Color.red);
		}

		// If the enemy has a lightcone last update the position and check whether the cone sees a player
		if (_lightCone != null)
		{
			// Check whether the enemy is spotting a player
			if (_lightCone.GetFoundPlayer() != null)
			{
				// The light cone is only queried here; the spotted player handles the reaction.
				_lightCone.GetFoundPlayer().OnSpottedByLightCone(_lightCone);
			}
		}
	}

	/*  SetupStates
	 *  sets up all states needed for the enemy class
	*/
	protected virtual void SetupStates() { }
	
	/*  SetupActions
	 *  sets up all actions for the command state
	*/
	protected virtual void SetupActions()  { }

	/*  AddState
	 *  Adds a state the states of the enemy
	*/
	protected bool AddState(EnemyState state)
	{
		if (state == null)
			return false;
		// Duplicate IDs are rejected and the first registered state is kept.
		if (_states.ContainsKey(state.GetStateID()))
			return false;
		_states.Add(state.GetStateID(), state);
		return true;
	}
	
	/*  SetState
	 *  Sets a new state for the AI of the enemy
	*/
	public bool SetState(EnemyStateID newState)
	{
		float time = PidTimer._time;
		float delta = PidTimer._deltaTime;

		// Exit gets the incoming ID and Enter gets the outgoing ID, so states can react to the
		// transition.
		if (_currentStateID != EnemyStateID.NoState && _currentState != null)
			_currentState.Exit(time, delta, newState);			// Exit the current state

		EnemyState nextState = null;							// Stays null if the state can't be found
		if (newState != EnemyStateID.NoState)
		{
			if (_states.TryGetValue(newState, out nextState) && nextState != null)
				nextState.Enter(time, delta, _currentStateID);			// Enter the new state
		}

		// The ID is stored even when the lookup failed; Update then skips the null state until
		// another SetState.
		_currentState = nextState;								// Switch to next state
		_currentStateID = newState;							// Update the ID

		if (_currentState == null && _currentStateID != EnemyStateID.NoState)
			Debug.LogError("Could not set state " + _currentStateID + " on " + name + ".");

		// True for NoState or a found state; false only when the requested state was missing.
		return _currentStateID == EnemyStateID.NoState || _currentState != null;
	}

    public override void OnDestroy() {
        base.OnDestroy();
        DestroyStates();
    }

	/*  DestroyStates
	 *  Destroys all states in the states dictionary
	*/
	public void DestroyStates()
	{
		if (_states != null)
		{
			foreach (KeyValuePair<EnemyStateID, EnemyState> state in _states)
				state.Value.Destroy();
		}
		
		// Nulled so a second call does not destroy the states again.
		_states = null;
	}
	// ======================= //
	// 	    SETTERS/GETTERS	   //
	// ======================= //

	/*  SetLightConeActive
	 *  if there is a lightcone attached, it will be toggled on/off
	*/
	public virtual void SetLightConeActive(bool b)
	{
		if (_lightCone != null)
			_lightCone.SetEnabled(b);
	}

	/*  Walk
	 *  AI blackbox help function that makes the enemy walk distance at speed
	*/
    public void Walk(float speed) {
        Walk(speed, false);
    }
	public void Walk(float speed, bool onlyX)
	{
		float walkAngle = 0;
		Vector3 floorNormal = _collision.GetFloorNormal();
		if (floorNormal != Vector3.zero)
        {
            // Slope angle relative to flat ground; a floor normal of (0,1) gives 0, so all speed
            // goes to x.
            walkAngle = Mathf.Atan2(floorNormal.y, floorNormal.x) - Mathf.PI / 2;
        }
		_speed.x += Mathf.Cos(walkAngle) * speed;
        // With onlyX the slope still reduces horizontal speed through the cosine, but adds no
        // vertical part.
        if (!onlyX)
            _speed.y += Mathf.Sin(walkAngle) * speed;
	}
	
	/*  Fall
	 *  AI blackbox help function that makes the enemy fall with given acceleration
	*/
	public void Fall(float fallAcceleration, float maxFallSpeed)
	{
		// Can't move when on the ground, or when captured in the time beam
		if (_onGround || _currentBeam != null)
		{
			// Resets the accumulated fall speed so the next fall starts from zero.
			_fallSpeed = 0f;
		}
		else
		{
			float delta = PidTimer._deltaTime;

			// Apply acceleration when falling
			_fallSpeed += fallAcceleration * delta;

			// Check whether the fall speed exceeds the max fall speed
			if (_fallSpeed > maxFallSpeed)
				_fallSpeed = maxFallSpeed;

			// Apply the fall speed
			_speed.y -= _fallSpeed;
		}
	}

	/*  SetDirectionImmediately
	 *  AI blackbox help function that directly makes the enemy look at direction
	*/
	public void SetDirectionImmediately(float dir)
	{
		_direction = _directionMesh = dir;
		// Direction 1 gives a 90 degree yaw and -1 gives 270.
		_graphics.rotation = Quaternion.AngleAxis(_direction * -90 + 180, Vector3.up);
	}

	protected EnemyState GetCurrentState() { return _currentState; }
}
