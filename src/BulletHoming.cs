/*
 * Steers a bullet toward the closest player in range each frame at a capped turn rate. It tracks
 * how long it has been locked on, to play a lock sound, show an endpoint marker and start a loop
 * whose pitch varies with distance. Quick-turn bullets that face too far from the target slow
 * down, then spin around fast before steering resumes. Losing the target resets the lock, and a
 * life limit folds the bullet away.
 */
using UnityEngine;

public class BulletHoming : BulletBase {
	public bool _quickTurn;
	public bool _requiresLineOfSight;
	
	public float _angleSpeed = 80;
	public float _angleLimit = 180;
	public float _maxTriggerDistance = 20;
	
	public float _maxTime = 10;
	
	private Transform _graphicsEndpoint;
	
	private float _life;
	
	private bool _doingQuickturn;
	
	public AudioClip _audioHomingLoop;
	public AudioClip _audioHomingLock;
	
	private AudioObject _audioObjectHomingLoop;
	private float _audioTimer;
	
	private float _lockTimer;
	
	public override void Initialize (Vector3 direction)
	{
		base.Initialize (direction);
		
		_life = 0;
		_doingQuickturn = false;
		_speed = _baseSpeed;
		
		_lockTimer = 0;
		
		_audioObjectHomingLoop = null;
		
		_graphicsEndpoint = transform.FindChild("_Fold/_Graphics/_Endpoint");
		if (_graphicsEndpoint != null) {
			_graphicsEndpoint.gameObject.SetActiveRecursively(false);
		}
	}
	
	protected override void Move (float dt)
	{
		base.Move (dt);
		
		PlayerBase target = MM.Get._playerManager.GetClosestPlayer(transform.position, _maxTriggerDistance);
		// No target in range, or one inside a smoke bomb, ends homing through StopHoming. The
		// return below skips that while a target is tracked.
		if((bool)target && target._inSmokeBomb == 0.0f) {
			
			if (!_requiresLineOfSight || HasLineOfSightTo(target._aabb._position)) {
				Vector3 targetPos = target._aabb._position - transform.position; targetPos.z = 0;
				
				float angle = Mathf.Atan2(_direction.y, _direction.x) * 180 / Mathf.PI;
				float targetAngle = Mathf.Atan2(targetPos.y, targetPos.x) * 180 / Mathf.PI;
				float diff = Mathf.DeltaAngle(angle, targetAngle);
				
				if (Mathf.Abs(diff) <= _angleLimit && !_doingQuickturn) {
					// Turning is capped at _angleSpeed degrees per second times the music
					// modifier: 80, dt 0.02 and modifier 1 allow 1.6 degrees.
					diff = Mathf.Clamp(diff, _angleSpeed * -dt * MM.Get._enemyManager.GetMusicMod, _angleSpeed * dt * MM.Get._enemyManager.GetMusicMod);
					
					float a = (angle + diff) * Mathf.Deg2Rad;
					_direction.x = Mathf.Cos(a);
					_direction.y = Mathf.Sin(a);
					_direction.z = 0;
					SetDirection(_direction);
					
					_lockTimer += dt;
					
					if (_quickTurn) {
						// While tracking, speed eases back toward _baseSpeed at 15 units per
						// second.
						_speed = Mathf.Clamp(_baseSpeed, _speed - dt * 15, _speed + dt * 15);
					}
				}
				else {
					if (_quickTurn) {
						// Outside the angle limit, a quick-turn bullet loses 7 units per second
						// and switches to the fast turn at 3 or below.
						_speed = Mathf.Max(0, _speed - dt * 7);
						
						if (_speed <= 3) {
							_doingQuickturn = true;
						}
					}
				}
				
				if (_doingQuickturn) {
					diff = Mathf.DeltaAngle(angle, targetAngle);
					
					// The fast turn allows up to 1000 degrees per second and ends once the
					// remaining difference is under 1 degree.
					diff = Mathf.Clamp(diff, 1000 * -dt, 1000 * dt);
					
					float a = (angle + diff) * Mathf.Deg2Rad;
					_direction.x = Mathf.Cos(a);
					_direction.y = Mathf.Sin(a);
					_direction.z = 0;
					SetDirection(_direction);
					
					if (Mathf.Abs(diff) < 1) {
						_doingQuickturn = false;
					}
				}
				
				return;
			}
		}
		
		StopHoming();
	}
	
	protected override void Update ()
	{
		if (PidTimer._isPaused || !_isActive) {
			return;
		}
		
		base.Update();
		float dt = PidTimer._deltaTime;
		
		if (_isActive) {
			_life += dt;
			
			if (_life > _maxTime && _foldBehavior.GetT() >= 1) {
				_foldBehavior.Fold();
				
				if (_audioFold != null) {
					MM.Get._audioManager.PlaySound(_audioFold, false, transform.position);
				}
			}
			
			if(!_isKilled) {
				// Each check fires only on the frame _lockTimer crosses its threshold: the lock
				// sound and marker at 0.5 seconds of tracking, and the homing loop at 0.7.
				if (_lockTimer >= 0.5f && _lockTimer - dt < 0.5f) {
					MM.Get._audioManager.PlaySound(_audioHomingLock, false, transform.position);
					if (_graphicsEndpoint != null) {
						_graphicsEndpoint.gameObject.SetActiveRecursively(true);
					}
				}
				if (_lockTimer >= 0.7f && _lockTimer - dt < 0.7f) {
					_audioObjectHomingLoop = MM.Get._audioManager.PlaySound(_audioHomingLoop, true, transform);
				}
				
				if (_audioObjectHomingLoop != null) {
					Vector3 delta = MM.Get._playerManager.GetClosestPlayer(transform.position)._aabb._position - transform.position;
					// Pitch rises as the closest player nears. At distance 2, t is 0.5 and pitch
					// is 1.165 times the music modifier; 0.5 or less gives 1.33, and 3.5 or more
					// gives 1.0.
					float t = 1.0f - Mathf.Clamp01((delta.magnitude - 0.5f) / 3);
					_audioObjectHomingLoop._source.pitch = Mathf.Lerp(1.0f, 1.33f, t) * MM.Get._enemyManager.GetMusicMod;
				}
			}
		}
	}
	private void StopHoming() {
		if (_lockTimer > 0) {
			// Resetting to -0.5 rather than 0 means a new lock needs a full second of tracking
			// before the lock sound plays.
			_lockTimer = -0.5f;
			
			AudioObject.Release(ref _audioObjectHomingLoop);
			
			if (_graphicsEndpoint != null) {
				_graphicsEndpoint.gameObject.SetActiveRecursively(false);
			}
		}
	}
	
	/// <summary>
	/// Releases the homing loop in addition to the base loop sound before the object is pooled.
	/// </summary>
	public override void Destroy ()
	{
		AudioObject.Release(ref _audioObjectHomingLoop);
		base.Destroy();
	}
	
	public override void OnDestroy ()
	{
		AudioObject.Release(ref _audioObjectHomingLoop);
		base.OnDestroy();
	}
	
	public override void Reset ()
	{
		AudioObject.Release(ref _audioObjectHomingLoop);
		base.Reset();
	}
}
