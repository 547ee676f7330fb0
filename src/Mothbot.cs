/*
 * Drives a hovering enemy that is drawn toward gravity beams inside a rectangular patrol area.
 * Every 0.2 to 0.4 seconds Update picks the nearest reachable point on an expanded beam and
 * accelerates toward it, then applies decay, contact clamping, separation from other Mothbots, a
 * floating bob and world collision before placing the transform. An active music box or the hurt
 * timer suspends steering. The `_isDad` variant is larger, ignores damage, collides only with
 * static geometry, and kills any ordinary Mothbot that overlaps it.
 */
using UnityEngine;

public class Mothbot : EnemyBase
{
	Transform _graphics;

	public Collider _additionCollider;
	CollisionAABB _collisionAABB;
	int _collisionMask;

	Vector3 _velocity;
	float _radius, _timer;
	Vector3 _targetPoint;
	bool _gotTargetPoint;
	float _floatingTimeOffset;
	
	float _offset;
	
	public Transform _minObject, _maxObject;
	Vector3 _min, _max;
	
	Vector2 _look;
	float _blinkTimer, _hurtTimer;
	
	public float _maxDistance = 8.0f;
	
	public bool _isDad;
	public AudioClip _audioIdle, _audioBlink;
	public AudioClip[] _audioAwake;
	AudioObject _audioObjectIdle;

	public override void Start()
	{
		base.Start();

		// Only damage and pressure collisions are forwarded to this enemy.
		transform.FindChild("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure );
		_graphics = transform.Find("_Graphics");
		
		_animation = _graphics.GetComponent<Animation>();
		
		_animation["idle"].wrapMode = WrapMode.Loop;
		_animation["blink"].wrapMode = WrapMode.Once;
		_animation["hurt"].wrapMode = WrapMode.Once;
		// Blink runs on layer 1 so it plays over the looping idle on the base layer.
		_animation["blink"].layer = 1;
		PlayAnim("idle");
		
		_collisionAABB = new CollisionAABB(rigidbody, _aabb, collider);
		_collisionAABB.SetBounds( new Vector3(-0.55f, -1.1f, 0.0f), new Vector3(0.55f, 1.1f, 0.0f) );
		
		// Fills `_min`/`_max`; the beam search only accepts target points inside this rectangle.
		GetMinAndMax();
		
		_collisionMask = (1 << LayerMask.NameToLayer("Static"))|
						(1 << LayerMask.NameToLayer("Dynamic"))|
						(1 << LayerMask.NameToLayer("MovingPlatform"));
						
		
		_velocity = Vector3.zero;
		_radius = 0.5f;
		_timer = 0.0f;
		
		_targetPoint = Vector3.zero;
		_gotTargetPoint = false;
		
		_floatingTimeOffset = Random.Range( 0.0f, 1000.0f );
		
		_currentBeam = null;
		
		_offset = 0.0f;
		
		_blinkTimer = 0.0f;
		
		if(_isDad)
		{
			// With a mask of 0, the line-of-sight SphereCast in Update hits nothing, so that check
			// always passes for the dad.
			_collisionAABB._mask = (1 << LayerMask.NameToLayer("Static"));
			_collisionMask = 0;
			
			_collisionAABB.SetBounds( new Vector3(-1.3f, -2.3f, 0.0f), new Vector3(1.3f, 3.2f, 0.0f) );
		}
		
		_audioObjectIdle = MM.Get._audioManager.PlaySound(_audioIdle, true, _graphics);
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		AudioObject.Release( ref _audioObjectIdle );
	}

	public override void Update()
	{
		if(PidTimer._isPaused)
			return;
		
		base.Update();
		
		float delta = PidTimer._deltaTime;
		
		// While the hurt animation plays, the steering block below is skipped entirely.
		_hurtTimer = Mathf.Max(_hurtTimer - delta, 0.0f);
		if( !MM.Get._enemyManager.ActiveMusicBox && _hurtTimer == 0f )
		{
			_timer -= delta;
			if(_timer < 0.0f)
			{
				_timer = Random.Range(0.2f, 0.4f);
				
				bool wasActive = _gotTargetPoint;
				
				_gotTargetPoint = false;
				float dist = -1;
				foreach(GravityBeam b in GravityBeam._ALL_BEAMS)
					if( !b.IsDisabled() && b.IsExpanded( 0.1f ) )
				{
					Vector3 a = b.GetSourceSpot();
					Vector3 c = b.GetTopPoint();
					
					// Trims each beam end by the body radius plus 0.1, but never past the
					// midpoint. With radius 0.5, a 4-unit beam loses 0.6 at each end, while a
					// 1-unit beam collapses to its midpoint.
					float dif = Mathf.Min(_radius+0.1f, (a-c).magnitude*0.5f);
					
					a = a + b._dir * dif;
					c = c - b._dir * dif;
	
					
					Vector3 toCenter = _aabb._position - a;
					
					// Parameter of the closest point on the trimmed segment to this enemy, 0 at
					// the source end and 1 at the top.
					float beamDist = Mathf.Clamp01( Vector3.Dot(toCenter, c-a)/(c-a).sqrMagnitude );
					
					// `wave` lies in [-2, 2], and `_offset` may move at most 1 toward it per
					// evaluated beam, so the chosen point drifts along the beam rather than
					// jumping.
					var wave = Mathf.Sign(Random.Range(-1.0f, 1.0f))*Random.Range(0.0f, 2.0f);
					
					_offset = Mathf.Clamp(wave, _offset - 1.0f, _offset + 1.0f);
					
					// Shifts the parameter by `_offset` in world units. On a 4-unit segment an
					// offset of 1 moves the parameter by 0.25.
					beamDist = Mathf.Clamp01(beamDist + _offset/(c-a).magnitude);
					
					
					Vector3 p = a + (c-a)*beamDist;
					Vector3 dispv = p - _aabb._position;
					// A candidate must be within `_maxDistance`, inside the patrol rectangle,
					// nearer than any earlier candidate, and reachable by a clear sphere sweep and
					// smoke test.
					if(dispv.sqrMagnitude < _maxDistance*_maxDistance)
					{
						Vector3 disp = p - (_max+_min)*0.5f;
						
						if( Mathf.Abs(disp.x) < Mathf.Abs(_max.x - _min.x)*0.5f &&
							Mathf.Abs(disp.y) < Mathf.Abs(_max.y - _min.y)*0.5f )
						
						if(dist < 0 || dispv.sqrMagnitude < dist)
						if(!Physics.SphereCast(new Ray(_aabb._position, dispv.normalized), _radius, dispv.magnitude, _collisionMask))
						{
							if(!SmokeBombDeployed.TestRay(_aabb._position, p))
							{
								dist = dispv.sqrMagnitude;
								_targetPoint = p;
								_gotTargetPoint = true;
								_currentBeam = b;
								// The awake sound plays only when a target is regained after a
								// search that found none.
								if(!wasActive)
								{
									MM.Get._audioManager.PlaySound(_audioAwake[Random.Range(0,_audioAwake.Length)], false, _graphics);
								}
							}
						}
					}
				}
			}
		
		
			if(_gotTargetPoint)
			{
				if(EditorInterface.Get._layerAI)
				{
				}
				
				Vector3 disp = _targetPoint - _aabb._position;
				float dist = disp.magnitude;
				
				float mult = 5.0f;
				// Acceleration tapers linearly from 5 at distance 2 to 0 at distance 0.1. At
				// distance 1.05, `mult` is 5 × 0.95 / 1.9 = 2.5.
				if(dist < 2.0f)
					mult *= Mathf.Max(0.0f, dist-0.1f)/1.9f;
				
				_velocity += disp.normalized * delta * mult;
				
				float max = 1.5f;
				if(_isDad)
					max = 2.0f;
				
				if(_velocity.magnitude > max)
					_velocity = _velocity.normalized*max;
			}
			
			
			// Clamping 0 into [v − 2δ, v + 2δ] pulls each axis toward zero by at most 2 units per
			// second, without overshooting.
			_velocity.x = Mathf.Clamp(0.0f, _velocity.x-delta*2.0f, _velocity.x+delta*2.0f);
			_velocity.y = Mathf.Clamp(0.0f, _velocity.y-delta*2.0f, _velocity.y+delta*2.0f);
			_velocity.z = Mathf.Clamp(0.0f, _velocity.z-delta*2.0f, _velocity.z+delta*2.0f);
			
			
			// Removes the velocity component whose sign opposes the reported collision on that
			// axis.
			if(_collisionAABB.GetVerticalCollision() > 0.0f)
				_velocity.y = Mathf.Max(0.0f, _velocity.y);
			
			if(_collisionAABB.GetVerticalCollision() < 0.0f)
				_velocity.y = Mathf.Min(0.0f, _velocity.y);
			
			if(_collisionAABB.GetHorizontalCollision() > 0.0f)
				_velocity.x = Mathf.Max(0.0f, _velocity.x);
			
			if(_collisionAABB.GetHorizontalCollision() < 0.0f)
				_velocity.x = Mathf.Min(0.0f, _velocity.x);
			
		}
		
		if(!_isDad)
		{
			// Pairs are separated along the axis with the smaller overlap, by half the overlap
			// capped at 2.5 × delta, applied equally and oppositely to both bots. Each pair is
			// visited from both sides, and a dad can be pushed too.
			foreach(EnemyBase e in MM.Get._enemyManager.GetEnemies())
				if(e is Mothbot && e != this)
			{
				Mothbot m = (Mothbot) e;
				
				Vector3 disp = m._aabb._position - _aabb._position;
				disp.z = 0.0f;
				Vector3 limit = _aabb._extents + m._aabb._extents + Vector3.one*0.4f;
				
				// Overlap within 80 percent of the padded combined extents of a dad kills this
				// Mothbot.
				if(m._isDad && Mathf.Abs(disp.x) < limit.x*0.8f && Mathf.Abs(disp.y) < limit.y*0.8f)
				{
					Kill();
				}
				
				if(Mathf.Abs(disp.x) < limit.x && Mathf.Abs(disp.y) < limit.y)
				{
					float sx = (limit.x - Mathf.Abs(disp.x))*Mathf.Sign(disp.x);
					float sy = (limit.y - Mathf.Abs(disp.y))*Mathf.Sign(disp.y);
					
					if( Mathf.Abs(sx) < Mathf.Abs(sy) )
					{
						float s = Mathf.Clamp(sx*0.5f, -delta*2.5f, delta*2.5f);
						_velocity.x -= s;
						m._velocity.x += s;
					}
					else
					{
						float s = Mathf.Clamp(sy*0.5f, -delta*2.5f, delta*2.5f);
						_velocity.y -= s;
						m._velocity.y += s;
					}
				}
			}
		}
		
		
		_blinkTimer -= delta;
		if(_blinkTimer <= 0.0f && !MM.Get._enemyManager.ActiveMusicBox )
		{
			_blinkTimer = Random.Range(5.0f, 9.0f);
			_animation.Play("blink");
			
			MM.Get._audioManager.PlaySound(_audioBlink, false, _graphics);
		}
		else if( MM.Get._enemyManager.ActiveMusicBox )
		{
			_velocity = Vector3.MoveTowards( _velocity, Vector3.zero, delta*5.0f );//motion
			
			_blinkTimer = 5.0f;
			_animation.Play("blink");
			if(_animation["blink"].normalizedTime > 0.5f)
				_animation["blink"].normalizedTime = 0.5f;
		}
		
		// Per-instance phase offset desynchronises the bob. The periods are 3.3, 2.2 and 3.0
		// seconds, and the dad's amplitude is tripled.
		float multiple = _isDad? 3.0f : 1.0f;
		
		float time = PidTimer._time + _floatingTimeOffset;
		
		_aabb._position.x += Mathf.Sin(time*Mathf.PI*2.0f/3.3f)*0.05f*delta*multiple;
		_aabb._position.y += Mathf.Sin(time*Mathf.PI*2.0f/2.2f)*0.10f*delta*multiple;
		_aabb._position.z += Mathf.Sin(time*Mathf.PI*2.0f/3.0f)*0.30f*delta*multiple;
		
		_aabb._position += _velocity * delta;
		
		_collisionAABB.SetStartupValues();
		// The additional collider is switched off only for the duration of WorldCollision.
		if(_additionCollider != null)
			_additionCollider.enabled = false;
		_collisionAABB.WorldCollision();
		if(_additionCollider != null)
			_additionCollider.enabled = true;
		
		if(_collisionAABB.IsGettingCrushed())
			Kill();
		
		transform.position = _aabb._position - _collisionAABB.GetOffset();
		
		// Tilts the graphics toward the velocity direction, reaching full tilt at speed 1 and
		// changing by at most 30 degrees per second per axis.
		float ang = Mathf.Atan2( _velocity.y, _velocity.x ) - Mathf.PI*0.5f;
		float tilt = 14.323945f*Mathf.Clamp01(_velocity.magnitude/1.0f);
		
		Vector2 look = new Vector2(Mathf.Cos(ang)*tilt, Mathf.Sin(ang)*tilt);
		
		_look.x = Mathf.Clamp(look.x, _look.x - delta*30.0f, _look.x + delta*30.0f);
		_look.y = Mathf.Clamp(look.y, _look.y - delta*30.0f, _look.y + delta*30.0f);
		
		_graphics.rotation = Quaternion.Euler(_look.x, _look.y, 0);
		
		if(EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe( Color.red );
		}
		
		if(EditorInterface.Get._layerAI)
		{
		}
		
		updateAnimRedirects();
	}
	
	public override void TakeDamage(Damage damage)
	{
		// Dads and non-positive damage are ignored. A surviving hit pauses steering for the hurt
		// clip length, and a lethal one stops the idle loop.
		if(_invincible)
			return;
		
		if( !_isDad && damage._amount > 0)
		{
			base.TakeDamage(damage);
			
			if(_health > 0)
			{
				blendInAnimPlusRedirect("hurt", "idle");
				_hurtTimer = _animation["hurt"].length;
			}
			else
			{
				_audioObjectIdle._source.Stop();
			}
		}
	}
	
	private void OnDrawGizmos()
	{
        if (EditorInterface.Get._layerAI)
        {
            // Outside play mode the rectangle is recomputed so marker edits show immediately.
            if (!Application.isPlaying) GetMinAndMax();

            Gizmos.color = Color.red;
            Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0.0f), new Vector3(_max.x, _max.y, 0.0f));
            Gizmos.DrawLine(new Vector3(_min.x, _min.y, 0.0f), new Vector3(_max.x, _min.y, 0.0f));
            Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0.0f), new Vector3(_min.x, _min.y, 0.0f));
            Gizmos.DrawLine(new Vector3(_max.x, _max.y, 0.0f), new Vector3(_max.x, _min.y, 0.0f));
            Gizmos.color = Color.white;
		}
	}
	
	/// <summary>
	/// Builds an order-independent rectangle from the two marker objects, or a 2×2 square centred
	/// on the enemy when either marker is missing.
	/// </summary>
	private void GetMinAndMax()
	{
		if(_minObject && _maxObject)
		{
			Vector3 limitA = _minObject.transform.position;
			Vector3 limitB = _maxObject.transform.position;
			
			_min.x = Mathf.Min(limitA.x, limitB.x);
			_min.y = Mathf.Min(limitA.y, limitB.y);
			_max.x = Mathf.Max(limitA.x, limitB.x);
			_max.y = Mathf.Max(limitA.y, limitB.y);
		}
		else
		{
			_min = _max = transform.position;
			_min.x--;
			_min.y--;
			_max.x++;
			_max.y++;
		}
	}
}
