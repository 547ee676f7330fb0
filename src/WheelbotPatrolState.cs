/*
 * Drives a wheel bot while it patrols: walking, turning, falling, landing and shooting. Enter
 * starts the looping walk sound, or starts a landing stun when the bot comes from the in-air
 * state. Update handles landing and counts down the stun. Once the mesh has finished turning, it
 * gathers reasons to turn from wall contact, overlapping wheel bots, cliffs and steep walls before
 * it sets speed and fires. Airborne updates apply gravity and switch to levitate after 0.1 s off
 * the ground.
 */
using UnityEngine;

public class WheelbotPatrolState : EnemyState{
			
	bool _wasInAir;
	float _fallStunTimer;
	float _fallTimer;
	float _shootTimer;
	AudioObject _audioObjectWalk = null;
		
	public WheelbotPatrolState(IntelligentEnemy enemy):base(enemy){}
		
	public override EnemyStateID GetStateID()
	{	
		return EnemyStateID.PatrolState;
	}
		
	public override void Enter (float t, float dt, EnemyStateID oldStateID)
	{
		_fallStunTimer = 0.0f;
		// Starting at 0.1 lets the first airborne update with a positive dt pass the threshold at
		// once.
		_fallTimer = 0.1f;
		_shootTimer = 0.0f;

		if (oldStateID != EnemyStateID.InAirState)
		{
			_wasInAir = false;
			_audioObjectWalk = MM.Get._audioManager.PlaySound(((WheelBot)_enemy)._audioWalk, true, _enemy.transform);
		}
		else
		{
			_fallStunTimer = 0.5f;
			
			_wasInAir = true;

			_enemy.CrossFadeAnim("levitate");
		}		
	}
		
	public override void Exit (float t, float dt, EnemyStateID newStateID)
	{				
		AudioObject.Release(ref _audioObjectWalk);
	}

	public override void Destroy()
	{
		AudioObject.Release(ref _audioObjectWalk);
	}
		
	public override void Update(float t, float dt)
	{

		WheelBot w = (WheelBot)_enemy;

		// On landing: stun for 0.5 s, zero the vertical speed, play the land sound, and restart
		// the walk loop after releasing any earlier one.
		if(_wasInAir && _enemy._onGround)
		{
			_enemy._collision._ongroundState = true;
			_enemy.blendInAnimPlusRedirect("land", "idle", 0.0f, 0.0f);
			_fallStunTimer = 0.5f;
			_wasInAir = false;
			_enemy._speed.y = 0.0f;
			_enemy._isLanding = true;
			_shootTimer = 0.0f;

			MM.Get._audioManager.PlaySound(((WheelBot)_enemy)._audioLand, false, _enemy._aabb._position);
			AudioObject.Release(ref _audioObjectWalk);
			_audioObjectWalk = MM.Get._audioManager.PlaySound(((WheelBot)_enemy)._audioWalk, true, _enemy.transform);
		}

		// While a music box is active and the bot is grounded, the update does nothing, not even
		// resetting the fall timer.
		if(!MM.Get._enemyManager.ActiveMusicBox && _enemy._onGround)
		{
			if(_fallStunTimer > 0.0f)
			{
				_fallStunTimer -= dt;
				
				if(_fallStunTimer <= 0.0f)
				{
					_enemy._isLanding = false;
					_enemy.CrossFadeAnim("walk", 0.2f);
					_shootTimer = 0.0f;
				}
			}
			else if(Mathf.Abs(_enemy._direction-_enemy._directionMesh) <= 0.01f)
			{
				bool turnRight = false;
				bool turnLeft = false;

				
				// turnRight ends with _direction at -1 and turnLeft with +1; if both are set,
				// turnRight wins.
				if(_enemy._collision.GetHorizontalCollision() < 0.0f)
				{
					turnRight = true;
				}
				if(_enemy._collision.GetHorizontalCollision() > 0.0f)
				{
					turnLeft = true;
				}

				//find any other wheelbots
				foreach(EnemyBase eb in MM.Get._enemyManager.GetEnemies())
				{	
					if(!(eb is WheelBot))
					{					
						 continue;
					}
					
					WheelBot wb = (WheelBot)eb;
	
					if(wb == null || wb == _enemy)
					{
						continue;
					}
	
					if(wb._aabb.Intersects(_enemy._aabb))
					{
						// An overlapping wheel bot ahead in the travel direction triggers a turn
						// away from it; one behind is ignored.
						float dir = Mathf.Sign(wb._aabb._position.x - _enemy._aabb._position.x);
											
						if(dir > 0.0f && _enemy._direction > 0.0f)
						{
							turnRight = true;
						}
						if(dir < 0.0f && _enemy._direction < 0.0f)
						{
							turnLeft = true;
						}
					}
				}
				
				if(w._isSmart)
				{
					// The cliff probe starts 0.75 above centre, just past the leading edge, and
					// sweeps down to 0.8 below the bot's base; no Static or Dynamic hit means
					// there is no floor ahead.
					float castDist = (_enemy._aabb._extents.y + 0.75f + 0.8f);
					Vector3 start = _enemy._aabb._position + Vector3.up*0.75f + Vector3.right*(_enemy._direction*(_enemy._aabb._extents.x + 0.1f + 0.01f));
					int mask = 1 << LayerMask.NameToLayer("Static") | 1 << LayerMask.NameToLayer("Dynamic");
					
					//check for cliffs
					if(!Physics.SphereCast(new Ray(start, Vector3.down), 0.1f, castDist, mask))
					{
						if(_enemy._direction > 0.0f)
						{
							turnRight = true;
						}
						else
						{
							turnLeft = true;
						}
					}
					
					RaycastHit hit;
					//if check for steep walls
					if(w._isHeightDifferenceSensitive && Physics.Raycast(_enemy._aabb._position + Vector3.down*(_enemy._aabb._extents.y-0.2f), Vector3.right*_enemy._direction, out hit, _enemy._aabb._extents.x+0.2f, mask))
					{
						// A hit whose normal has |x| above 0.9 counts as a wall too steep to
						// climb.
						if(Mathf.Abs(hit.normal.x) > 0.9f)
						{
							if(_enemy._direction > 0.0f)
							{
								turnRight = true;
							}
							else
							{
								turnLeft = true;
							}
						}
					}
			
				}
				
				if(turnRight)
				{
					_enemy._rotationSpeed = 4.0f;
					_enemy.blendInAnimPlusRedirect("turn_right", "walk", 0.2f, 0.2f);
					_enemy._direction = -1.0f;
					_enemy._speed.x = 0.0f;
					MM.Get._audioManager.PlaySound(w._audioTurn, false, w._aabb._position);
				}
				else if(turnLeft)
				{
					_enemy._rotationSpeed = 4.0f;
					_enemy.blendInAnimPlusRedirect("turn_left", "walk", 0.2f, 0.2f);
					_enemy._direction = 1.0f;
					_enemy._speed.x = 0.0f;
					MM.Get._audioManager.PlaySound(w._audioTurn, false, w._aabb._position);
				}
				
				float angle = 0.0f;
				
				Vector3 floorNormal = _enemy._collision.GetFloorNormal();
				if(floorNormal != Vector3.zero)
				{
					// Tilt from vertical: a flat normal (0,1) gives 0, so the cosine below scales
					// walk speed down on slopes.
					angle = Mathf.Atan2(floorNormal.y,floorNormal.x) - Mathf.PI*0.5f;
				}
				
				_enemy._speed.x = Mathf.Clamp(_enemy._direction*w._walkSpeed*Mathf.Cos(angle), _enemy._speed.x - dt*20.0f, _enemy._speed.x + dt*20.0f);	
				
				if(w._isSmart && w._canShoot)
				{
					bool shoot = true;
				
					Vector3 shootDir = _enemy.transform.right;
					shootDir.z = 0.0f;
					shootDir.Normalize();
				
					// Homing bullet types fire only while some player lies in front along the
					// bot's right axis; other types fire regardless.
					if(w._bulletType == BulletBuilder.BulletType.HOMING ||
					    w._bulletType == BulletBuilder.BulletType.HOMING_BIG ||
					    w._bulletType == BulletBuilder.BulletType.HOMING_WEAK ||
					    w._bulletType == BulletBuilder.BulletType.HOMING_QUICKTURN)
					{
						shoot = false;
					
						foreach(PlayerBase ps in MM.Get._playerManager.GetPlayers())
						{
							if(Vector3.Dot(shootDir,ps._aabb._position - _enemy._aabb._position) > 0.0f)
							{
								shoot = true;
							}
						}
					}
				
				
					if(shoot)
					{
						_shootTimer += dt;
				
						if(_shootTimer > w._shootFrequency)
						{
							if(w._bulletAlignTransform != null)
							{
								BulletBase bb = BulletBuilder.Get.Create(w._bulletType, w._bulletAlignTransform.position, shootDir);
								bb._ignoreICB = _enemy;
								bb._ignoreICBTimer = 0.5f;
							}
							_shootTimer = 0.0f;
						}
					}
				}
				
			}
			_fallTimer = 0.0f;
		}
		else if(!_enemy._onGround)
		{	
			_fallTimer +=dt;
			if(_fallTimer > 0.1f)
			{
				_enemy.CrossFadeAnim("levitate", 0.2f);
				_wasInAir = true;
				_enemy._collision._ongroundState = false;
			}
			// Gravity of 19.6 per second squared, with falling speed capped at 9.8.
			_enemy._speed.y = Mathf.Max(_enemy._speed.y - 19.6f*dt, -9.8f);
			_enemy._speed.x = Mathf.Clamp(0.0f, _enemy._speed.x - dt, _enemy._speed.x + dt);

		}
		
	}
}
