/*
 * Jumps an enemy along a ballistic arc. Enter snaps the start and target onto the ground below
 * them and picks a launch angle. It then solves for the launch velocity that reaches the target
 * under GRAVITY. Update applies gravity every frame and launches once the mesh has turned to face
 * the jump and the enemy is grounded. It finishes on landing or when the computed flight time runs
 * out.
 */
using UnityEngine;
#pragma warning disable

public class EnemyJumpAction : EnemyAction 
{
	private const float GRAVITY = 9.8f * 2.0f;
	
	private IntelligentEnemy _enemy;
	  
	private EnemyJumpCommand 	_command;

	private Vector3 _startPosition;
	private Vector3 _targetPosition;
	private Vector3 _initialVelocity;
	private float _flightTime;
	private bool _hasJumped;

	public EnemyJumpAction(IntelligentEnemy enemy)
	{
		_enemy = enemy;
		_initialVelocity = Vector3.zero;
	}

	public override EnemyCommand.ID GetCommandID()
	{
		return EnemyCommand.ID.JUMP;
	}

	public override void SetCommand(EnemyCommand command)
	{
		_command = (EnemyJumpCommand)command;
	}

	public override void Enter(float time, float deltaTime, EnemyCommand oldCommand)
    {
        _enemy._speed = Vector3.zero;

		_startPosition = _enemy._aabb._position;
		_targetPosition = _command._target;
		// A sphere of radius 0.5 is cast 1 unit down on the Static and Dynamic layers. On a hit,
		// the point is raised by the half-height so the arc runs between standing positions.
		int layers = (1 << LayerMask.NameToLayer("Static")) | 
						(1 << LayerMask.NameToLayer("Dynamic"));
		RaycastHit h;
		if(Physics.SphereCast(_startPosition, 0.5f, Vector3.down, out h, 1, layers))
		{
			_startPosition = h.point + Vector3.up * _enemy._aabb._extents.y;
		}
		if(Physics.SphereCast(_targetPosition, 0.5f, Vector3.down, out h, 1, layers))
		{
			_targetPosition = h.point + Vector3.up * _enemy._aabb._extents.y;
		}
		// Compute velocity vector
		Vector3 targetDiff = _targetPosition - _startPosition;
		float angle = 0;
		// A positive override angle is used in degrees, clamped to 30–85 with a warning; -1 from
		// the command means choose automatically.
		if(_command._overrideAngle > 0)
		{
			if(_command._overrideAngle < 30 || _command._overrideAngle > 85)
			{
				Debug.LogWarning("Enemy Jump Command, override angle must be between 30 and 85 degrees.");
			}
			angle = Mathf.Clamp(_command._overrideAngle, 30, 85) * Mathf.Deg2Rad;
		}
		else
		{
			// n is the unit normal of the start-to-target line in the xy plane; its dot with up is
			// the cosine of the slope. Flat gives dot 1, so s is 0 and the angle is 50°. Slopes
			// whose dot is 0.85 or less give s 1 and 75°. Downward jumps scale s by 0.8 for a
			// flatter arc.
			Vector3 n = Vector3.Cross(targetDiff, Vector3.back * Mathf.Sign(targetDiff.x)).normalized;
			float s = 1 - Mathf.Clamp01((Vector3.Dot(n, Vector3.up) - 0.85f) / (1.0f - 0.85f));
			
			if(targetDiff.y < 0)
			{
				s *= 0.8f;
			}
			angle = Mathf.Lerp(50, 75, s) * Mathf.Deg2Rad;
		}
		// Solves x = v·cosθ·T and y = v·sinθ·T − g·T²/2, giving T² = (|dx|·tanθ − dy) / (g/2).
		// Example: dx 4, dy 0, θ 50° gives T ≈ 0.70 s and speed s0 ≈ 8.9.
		float t = Mathf.Abs(targetDiff.x) / Mathf.Cos(angle);
		float flightTime = Mathf.Sqrt((t * Mathf.Sin(angle) - targetDiff.y) / (GRAVITY * 0.5f));

		float s0 = Mathf.Abs(targetDiff.x) / (flightTime * Mathf.Cos(angle));

		_initialVelocity.x = Mathf.Cos(angle) * s0 * Mathf.Sign(targetDiff.x);
		_initialVelocity.y = Mathf.Sin(angle) * s0;
		_initialVelocity.z = 0.0f;

		_flightTime = flightTime;
		_hasJumped = false;

		_enemy._direction = Mathf.Sign(targetDiff.x);
    }

	public override void Exit(float t, float dt, EnemyCommand newCommand)
	{
		_enemy._speed = Vector3.zero;
	}

	public override Status Update(float t, float dt)
	{
		_enemy._speed.y -= GRAVITY * dt; // gravity

        // Nothing happens until _directionMesh has caught up with _direction, so the enemy
        // finishes turning before it leaps.
        if (Mathf.Abs(_enemy._direction - _enemy._directionMesh) > 0.01f)
        {

        }
        else if (!_hasJumped)
		{
			if (_enemy._onGround)
			{
				_hasJumped = true;

				_enemy._speed = _initialVelocity;
			}
		}
		else
		{
			if (_enemy._onGround)
			{
				return Status.DONE;
			}

			// A fallback finish if no ground is detected within the computed flight time.
			_flightTime -= dt;
			if (_flightTime < 0)
			{
				return Status.DONE;
			}
		}


		return Status.PENDING;
	}
}
