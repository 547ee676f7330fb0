/*
 * Runs the player under script control. enter stores the state to return to and starts idling.
 * update only advances _base._controlScript. Each IEnumerable method is a step that sets speed,
 * facing or animation, then yields ContinueEvent until its end condition holds. ExitState returns
 * to the stored state, and exit stops movement, turns collision back on and sets the target depth
 * to the current z.
 */
using UnityEngine;
using System.Collections;

public class PlayerControlState : PlayerState
{
	private PlayerStateID _oldState;
	private Quaternion _oldTargetRotation;
	private float _oldTargetDepth;

	public InteractableObject _interactObj;

	public PlayerControlState(PlayerBase playerBase) : base(playerBase)
	{} 

	public override void enter(float t, float dt, PlayerStateID oldState)
	{
		_oldState         = oldState;
		_base.CrossFadeAnim("temp_idle", 0.1f);
	}
	
	public IEnumerable CrawlTo(Vector3 to)
	{
		_base.CrossFadeAnim("crawl", 0.1f);
		// The yaw is the unsigned angle between +z and the flat offset, signed by _dir. For
		// example, an offset of (3, 0, 0) gives 90 degrees, and the player then moves 2 units
		// along that facing.
		Vector3 toMod = new Vector3(to.x - _base.transform.position.x, 0, to.z - _base.transform.position.z);
		_base._dir = Mathf.Sign(to.x - _base.transform.position.x);
		float angle = Vector3.Angle(new Vector3(0,0,1), toMod);
		_base._targetRot = Quaternion.AngleAxis(_base._dir * angle, Vector3.up);
		_base._speed = _base._targetRot * new Vector3(0, 0, 2f);
		_base._collide = false;
		_base._speed.y = 0;
		
		float lastMagnitude = (_base._aabb._position - to).magnitude;
		while(true)
		{
			float magnitude = (_base._aabb._position - to).magnitude;
			// Ends within 0.1 of the target, or once the distance starts growing after an
			// overshoot.
			if(magnitude < 0.1f || lastMagnitude < magnitude)
			{
				break;
			}
			lastMagnitude = magnitude;
			yield return new ContinueEvent();
		}
		_base._speed = Vector3.zero;
		_base._collide = false;
		_base._speed.y = 0;
	}

	public IEnumerable JumpOutOfVent(Vector3 ventPosition, Vector3 teleportTo)
	{
		Vector3 toMod     = new Vector3(ventPosition.x - _base.transform.position.x, 0, ventPosition.z - _base.transform.position.z);
		_base._dir        = Mathf.Sign(ventPosition.x - _base.transform.position.x);
		// The player is teleported before the facing is computed, but the facing uses the offset
		// measured from the old position.
		_base.Teleport(teleportTo, 1.0f, true);

		float angle       = Vector3.Angle(new Vector3(0,0,1), toMod);
		_base._targetRot  = Quaternion.AngleAxis(_base._dir * angle, Vector3.up);
		_base.transform.rotation = _base._targetRot;
		_base.blendInAnimPlusRedirect("vent_to_vent_idle", "vent_idle", 0, 0.1f);
		_base._animation["vent_to_vent_idle"].speed = 1.0f;
		while(true)
		{
			if(_base._animation.IsPlaying("vent_to_vent_idle"))
			{
				yield return new ContinueEvent();
			}
			else
			{
				break;
			}
		}
		_base.CrossFadeAnim("vent_idle", 0.1f);
	}
	
	public IEnumerable FallTo(Vector3 pos, Quaternion targetRot)
	{
		_base.CrossFadeAnim("fall_loop", 0.1f);
		_base._speed.y    = -13.0f;
		// Overwriting _oldState makes a later ExitState go to InAir.
		_oldState         = PlayerStateID.InAir;
		_base._targetRot  = targetRot;
		while(true)
		{
			if(_base._aabb._position.y < pos.y)
			{
				break;
			}
			yield return new ContinueEvent();
		}
	}
	
	public IEnumerable PlayAnimation(string animationName)
	{
		_base.CrossFadeAnim(animationName, 0.1f);
		while(true)
		{
			if(!_base._animation.IsPlaying(animationName))
			{
				break;
			}
			yield return new ContinueEvent();
		}
	}
	
	public IEnumerable TurnTo(Quaternion rotation)
	{
		_base._targetRot   = rotation;
		// Finishes only once the angle between target and transform reads 0.
		while(Quaternion.Angle(_base._targetRot, _base.transform.rotation) > 0f)
		{
			yield return new ContinueEvent();
		}
	}

	public IEnumerable RunTo(Vector3 to)
	{
		_base.CrossFadeAnim("temp_run", 0.1f);
		Vector3 toMod      = new Vector3(to.x - _base._aabb._position.x, 0.0f, to.z - _base._aabb._position.z);
		_base._dir         = Mathf.Sign(to.x - _base._aabb._position.x);
		float angle        = Vector3.Angle(new Vector3(0.0f, 0.0f, 1.0f), toMod);
		// setGroundAngle is called with 0 before the run starts.
		_base.setGroundAngle(0.0f);
		_base._targetRot   = Quaternion.AngleAxis(_base._dir * angle, Vector3.up);
		_base._speed       = _base._targetRot * new Vector3(0.0f, 0.0f, 4.5f);
		_base._collide     = false;
		_base._speed.y     = 0;
		
		Vector3 lastDelta  = _base._aabb._position - to;
		lastDelta.y        = 0.0f;
		while(true)
		{
			Vector3 delta  = _base._aabb._position - to;
			delta.y        = 0.0f;
			// The dot product of successive flat offsets drops below 0.01 when the target is
			// passed or reached. For example, (0.05, 0, 0) followed by (-0.04, 0, 0) gives -0.002.
			if(Vector3.Dot(lastDelta, delta) < 0.01f)
			{
				break;
			}
			lastDelta = delta;
			yield return new ContinueEvent();
		}
		_base._speed       = Vector3.zero;
		_base._collide     = false;
		_base._speed.y     = 0;
	}
	
	public IEnumerable Idle(float idleTime)
	{
		_base.CrossFadeAnim("temp_idle", 0.1f);
		float time = 0;
		while(true)
		{
			// Time is summed from PidTimer._deltaTime, so the wait follows that timer.
			time += PidTimer._deltaTime;
			if(idleTime < time)
			{
				break;
			}
			yield return new ContinueEvent();
		}
	}

	public IEnumerable IdleCrawl(float idleTime)
	{
		_base.CrossFadeAnim("temp_sit", 0.1f);
		float time = 0;
		while(true)
		{
			time += PidTimer._deltaTime;
			if(idleTime < time)
			{
				break;
			}
			yield return new ContinueEvent();
		}
	}
	
	public void Stop()
	{
		_base._speed = Vector3.zero;
	}
	
	public IEnumerable WaitForInteract(InteractableObject io)
	{
		InteractableObject interactableObject = io;
		while(true)
		{
			// A press that Interact refuses keeps waiting for the next press.
			if(_base.GetInput().GetButtonDown(InputLayout.Button.INTERACT))
			{
				if(interactableObject.Interact(_base))
				{
					break;
				}
			}
			yield return new ContinueEvent();
		}
	}


	public void ExitState()
	{
		// Returns to whatever enter or FallTo last stored.
		_base.setState(_oldState);
	}
	
    public override void exit(float t, float dt, PlayerStateID newState)
    {
		Stop();
		_base._collide              = true;
		// The target depth is set to the current z so the player stays at the depth the script
		// left it.
		_base._targetDepth          = _base._aabb._position.z;
    }

    public override void update(float t, float dt)
    {
		_base._controlScript.Update();
	}
}
