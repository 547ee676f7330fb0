/*
 * Runs a homing effect for a world-space rectangle. When a player stands inside it, the object
 * spawns 5.5 units to the player's left or right and curves toward a point 0.6 above them, slowing
 * and losing turning ability over 3 seconds. If it touches the player it attaches and follows at
 * rising speed; otherwise it resets after a random 0.5 to 2.5 second wait. Only CancelAttack
 * clears the attached state.
 */
using UnityEngine;

public class Nebula : MonoBehaviour
{
	public Vector3 _min, _max;
	bool _isActive, _isAttached;
	PlayerBase _targetPlayer;
	float _timer, _waitTimer, _angle;


	void Start()
	{
		// `_min` and `_max` are authored relative to the object and converted to world space once
		// here.
		_min += transform.position;
		_max += transform.position;
		
		SetAlpha(0.0f);
		
		_isActive = false;
		_isAttached = false;
		
		_targetPlayer = null;
		_timer = 0.0f;
		_waitTimer = 0.0f;
		
		_angle = 0.0f;
	}

	void Update()
	{
		if(PidTimer._isPaused)
			return;
		
		float delta = PidTimer._deltaTime;
		
		// The states are checked in order: waiting, searching for a player, approaching, attached.
		// A pending wait blocks all of the others.
		if(_waitTimer > 0.0f)
		{
			_waitTimer -= delta;
		}
		else if(!_isActive && !_isAttached)
		{
			Vector3 widthHeight = (_max - _min) * 0.5f;
			
			foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
			{
				Vector3 close = p._aabb._position - (_max + _min) * 0.5f;
				
				if( Mathf.Abs(close.x) < Mathf.Abs(widthHeight.x) &&
					Mathf.Abs(close.y) < Mathf.Abs(widthHeight.y) )
				{
					_isActive = true;
					_targetPlayer = p;
					_timer = 0.0f;
					
					// Picks a direction within ±30° of horizontal, then flips it to the opposite
					// side half the time. `_angle` starts pointing back at the player.
					float randomAngle = Random.Range(-1.0f,1.0f)*Mathf.Deg2Rad*30.0f;
					if(Random.Range(0,2) == 0)
						randomAngle += Mathf.PI;
					
					float amount = 5.5f;
					Vector3 disp = Vector3.zero;
					
					disp.x = Mathf.Cos(randomAngle)*amount;
					disp.y = Mathf.Sin(randomAngle)*amount;
					
					Vector3 target = _targetPlayer._aabb._position + Vector3.up*0.6f;
					target.z = 0.0f;
					
					transform.position = target + disp;
					
					_angle = Mathf.Atan2(-disp.y, -disp.x);
					
					break;
				}
			}
		}
		else if(_isActive && !_isAttached)
		{
			_timer += delta;
			
			float ratio = Mathf.Clamp01(_timer/3.0f);
			// Ease-out over 3 seconds. At 1.5 s, ratio = 1 − 0.5^1.5 ≈ 0.646, giving a speed of
			// about 2.47.
			ratio = 1.0f - Mathf.Pow(1.0f-ratio, 1.5f);
			
			float speed = Mathf.Lerp(7.0f, 0.0f, ratio);
			
			if(ratio < 0.9f)
				SetAlpha(_timer*3.0f);
			else
				SetAlpha(1.0f - (ratio-0.9f)/(1.0f-0.9f));
			
			// If the approach runs its full 3 seconds without contact, the attack ends and a new
			// search follows the wait.
			if(ratio >= 1.0f)
			{
				SetAlpha(0.0f);
				_isActive = false;
				_waitTimer = Random.Range(0.5f, 2.5f);
				
				return;
			}
			
			Vector3 target = _targetPlayer._aabb._position + Vector3.up*0.6f;
			target.z = 0.0f;
			
			float fx = Mathf.Atan2(target.y - transform.position.y, target.x - transform.position.x);
			
			// The turn rate starts at 60 degrees per second and falls linearly to zero by 3
			// seconds.
			float strength = 1.0f - Mathf.Clamp01(_timer/3.0f);
			_angle += Mathf.Clamp( Mathf.DeltaAngle(_angle*Mathf.Rad2Deg, fx*Mathf.Rad2Deg), -delta*60.0f*strength, delta*60.0f*strength )*Mathf.Deg2Rad;
			
			Vector3 disp = Vector3.zero;
			
			disp.x = Mathf.Cos(_angle);
			disp.y = Mathf.Sin(_angle);
			
			transform.position = transform.position + disp * speed * delta;
			
			Vector3 close = transform.position - _targetPlayer._aabb._position;
			// Contact is tested against the player's own position and extents with a 0.1 margin,
			// not against the raised target point.
			if(Mathf.Abs(close.x) < _targetPlayer._aabb._extents.x+0.1f &&
				Mathf.Abs(close.y) < _targetPlayer._aabb._extents.y+0.1f)
			{
				_isAttached = true;
				_isActive = false;
				_timer = 0.0f;
				return;
			}
		}
		else if(_isAttached)
		{
			_timer += delta;
			
			Vector3 target = _targetPlayer._aabb._position + Vector3.up*0.6f;
			target.z = 0.0f;
			
			
			// Follow speed rises from 5 to 80 units per second over 4 seconds, and each axis steps
			// toward the target by at most speed × delta.
			float speed = Mathf.Lerp(5.0f, 80.0f, Mathf.Clamp01(_timer*0.25f));
			
			Vector3 next = transform.position;
			
			next.x = Mathf.Clamp(target.x, next.x - delta*speed, next.x + delta*speed);
			next.y = Mathf.Clamp(target.y, next.y - delta*speed, next.y + delta*speed);
			next.z = Mathf.Clamp(target.z, next.z - delta*speed, next.z + delta*speed);
			
			transform.position = next;
		}
		
		if(EditorInterface.Get._layerAI)
		{
		}
	}
	
	
	void SetAlpha(float a)
	{
	}
	
	
	public void CancelAttack()
	{
		SetAlpha(0.0f);
		_isActive = false;
		_isAttached = false;
		// A cancel waits longer, 3 to 5 seconds, before the next search.
		_waitTimer = Random.Range(3.0f, 5.0f);
	}
	
	
	private void OnDrawGizmos()
	{
        if (EditorInterface.Get._layerAI)
        {
            Vector3 limitA = transform.position + _max;
            Vector3 limitB = transform.position + _min;

            Gizmos.color = Color.red;
            Gizmos.DrawLine(new Vector3(limitB.x, limitA.y, 0.0f), new Vector3(limitA.x, limitA.y, 0.0f));
            Gizmos.DrawLine(new Vector3(limitB.x, limitB.y, 0.0f), new Vector3(limitA.x, limitB.y, 0.0f));
            Gizmos.DrawLine(new Vector3(limitB.x, limitA.y, 0.0f), new Vector3(limitB.x, limitB.y, 0.0f));
            Gizmos.DrawLine(new Vector3(limitA.x, limitA.y, 0.0f), new Vector3(limitA.x, limitB.y, 0.0f));
            Gizmos.color = Color.white;
		}
	}
}
