/*
 * An enemy that flies a rocket along a five-segment curve shared by a SlybotOnRocketPath, which
 * calls Initialize before Unity runs Start, because Start reads _path. Each run waits on
 * _waitTimer (scaled by the music modifier), then folds out and advances _positionT by speed over
 * curve length. On the straight middle part it drops items from its hand on a timer, and it blends
 * bank animations around the two bends. At the end of a run it folds away and waits to respawn.
 * Kill switches it to a spinning fall until the run's timeline ends, and the next run start
 * revives it with Reset.
 */
using UnityEngine;

public class SlybotOnRocket : EnemyBase {
	

	/// <summary>
	/// Frame of the drop_bomb clip, counted at 30 per second, that should coincide with the actual
	/// drop; the clip is started that far ahead of the drop timer.
	/// </summary>
	private const int DROP_BOMB_ON_FRAME = 17;


	// General slybot fields
	private GameObject _graphics;
	private FoldBehavior _foldBehavior;
	/// <summary>
	/// Normalized place on the whole curve: 0 is the start of segment 1 and 1 is the end of segment
	/// 5.
	/// </summary>
	private float _positionT;
	/// <summary>
	/// T that the next run starts from: 1 on a backwards path, otherwise 0.
	/// </summary>
	private float _nextPositionT;
	/// <summary>
	/// While this is non-negative the enemy is waiting; the run starts on the update it drops below
	/// zero.
	/// </summary>
	private float _waitTimer;
	private bool _isVisisble;
	private bool _isDead;
	private bool _isMoving;
	/// <summary>
	/// True while the current tangent has almost no z component, i.e. on the straight part between
	/// the bends.
	/// </summary>
	private bool _isInPlayerLayer;
	private float _speed;
	

	// Rocket slybot fields
	private SlybotOnRocketPath _path;
	private QuadraticBezierCurve _spline;
	/// <summary>
	/// Per-enemy shift of the first drop, index times the path's per-enemy offset.
	/// </summary>
	private float _dropOffset;
	private float _dropTimer;
	private Transform _handTransform;
	private FoldBehavior _handFoldBehavior;
	private GameObject _spawnItem;
	/// <summary>
	/// Delay before a freshly spawned hand item is revealed.
	/// </summary>
	private float _spawnItemTimer;

	// Death animation fields
	private float _deadAngle;
	private float _deadAngleIncrement;
	private float _deadSpeed;
	/// <summary>
	/// Heading of the death fall; it turns toward _deadTargetTangent a little each update.
	/// </summary>
	private Vector3 _deadStartTangent;
	private Vector3 _deadTargetTangent;
	private ParticleEmitter _deadSmoke;

	// Rocket effect fields
	private Transform _rocketEffectsTransform;
	private Transform _rocketEffectsTargetTransform;


	// AI
	private CollisionAABB _collisionAABB;

	// Audio
	public AudioClip _audioRocketLoop;
	public AudioClip _audioRocketBank;
	public AudioClip[] _audioDie;
	private AudioObject _audioObjectRocketLoop;
	/// <summary>
	/// Set while a bank is in progress, so the bank sound plays once per bank rather than every
	/// update.
	/// </summary>
	private bool _bankingPlaySound;
	
	/// <summary>
	/// Staggers enemies by index: with _enemyIntervalInSeconds 1 and index 2, the wait timer starts
	/// at 2, so this enemy launches two (music-scaled) seconds after index 0.
	/// </summary>
	public void Initialize (SlybotOnRocketPath path, QuadraticBezierCurve spline, int index)
	{
		_path = path;
		_spline = spline;
		_speed = path._speed;
		_dropOffset = path._dropOffsetPerEnemy * index;
		_dropTimer = 0;
		_positionT = 0;
		_nextPositionT = path._backwards ? 1 : 0;
		_waitTimer = path._enemyIntervalInSeconds * index;
		_spawnItemTimer = 0;
	}


	// Use this for initialization
	public override void Start () {

		// Registers with the enemy manager; Kill removes it and the revive in Update adds it back.
		MM.Get._enemyManager.AddEnemy(this);
		
		// Setup AABB's etc.
		_aabb = new BVAABB();
		_aabb._position = transform.position;
		_collisionAABB = new CollisionAABB(gameObject, _aabb);
		_collisionAABB._mask = Masks.Get("Collidable");

		_foldBehavior = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
		_graphics = transform.FindChild("_Fold/_Graphics").gameObject;
		_animation = _graphics.GetComponent<Animation>();

		_animation["idle"].wrapMode = WrapMode.Loop;
		_animation["bank_left"].wrapMode = WrapMode.Loop;
		_animation["bank_right"].wrapMode = WrapMode.Loop;

		_animation["drop_bomb"].wrapMode = WrapMode.Once;
		_animation["drop_bomb"].layer = 1;
		// Makes one play of the clip last the drop interval, clamped to 0.1–1.5 s: a 1 s clip with
		// _dropFrequency 0.5 gets speed 2.
		_animation["drop_bomb"].speed = _animation["drop_bomb"].length / Mathf.Clamp(_path._dropFrequency, 0.1f, 1.5f);

		// Mount point in the right hand; spawned items are parented here until dropped.
		_handTransform = _graphics.transform.FindChild(
			"Slybot_Root/" +
			"Slybot_Hips/" +
			"Slybot_Spine/" +
			"Slybot_Spine1/" +
			"Slybot_Spine2/" +
			"Slybot_RightShoulder/" +
			"Slybot_RightArm/" +
			"Slybot_RightForeArm/" +
			"Slybot_RightForeArmRoll/" +
			"Slybot_RightHand/" +
			"Slybot_RightHand_Ctrl/" +
			"_DroppedItem");
		_handFoldBehavior = _handTransform.gameObject.GetComponent<FoldBehavior>();




		_rocketEffectsTransform = transform.FindChild("_RocketEffect");
		// Rocket effects are not under the animated graphics, so each update copies this bone's
		// pose onto them.
		_rocketEffectsTargetTransform = _graphics.transform.FindChild("Slybot_Root/Slybot_Hips/Slybot_Spine/Slybot_Spine1/Slybot_Spine2/Slybot_Rocket_Ctrl/RocketFlare");
		_deadSmoke = _rocketEffectsTransform.FindChild("DeathSmoke").GetComponent<ParticleEmitter>();
		_deadSmoke.emit = false;



		// Setup Collision
		_collision = new EnemyCollision(gameObject, _aabb);
		CollisionBehavior cb = GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.damage;

		// Starts hidden and parked; the wait timer running out starts the first run.
		_isMoving = false;
		SetVisible(false);
		
		Reset ();

	}




	private void Reset ()
	{
		_isDead = false;

		_health = _startHealth;

		FindLifebar();

		_collisionAABB.SetStartupValues();

		// Drops any running rocket loop so a revived enemy starts a fresh one.
		AudioObject.Release(ref _audioObjectRocketLoop);
	}



	public override void OnDestroy ()
	{
		base.OnDestroy();

		AudioObject.Release(ref _audioObjectRocketLoop);

	}

	// Update is called once per frame
	public override void Update () {

		// Nothing advances while paused or before the path is activated, including the wait timer.
		if (PidTimer._isPaused || !_path._active)
		{
			return;
		}

		float dt = PidTimer._deltaTime;




		// Wait timer
		if (_waitTimer >= 0)
		{
			_waitTimer -= dt * MM.Get._enemyManager.GetMusicMod;




			
			if (_waitTimer < 0)
			{

				// An enemy killed on its last run is revived here and re-registered, since Kill
				// removed it from the enemy manager.
				if (_isDead) 
				{
					Reset();
					MM.Get._enemyManager.AddEnemy(this);
				}

				// The looping rocket sound follows the graphics and is released when the fold
				// closes, on Kill, on Reset or on destroy.
				_audioObjectRocketLoop = MM.Get._audioManager.PlaySound(_audioRocketLoop, true, _graphics.transform);
				_bankingPlaySound = false;
				_positionT = _nextPositionT;
				_foldBehavior.ForceFoldOut();
				_isMoving = true;

				// Make him drop a stupid bomb.
				_dropTimer = -_dropOffset + _path._dropOffset;
				_spawnItemTimer = 0;


				SetVisible(true);


				// Must follow SetVisible(true), which turns on every emitter under the rocket
				// effects, including the death smoke.
				_deadSmoke.emit = false;


				// Each run starts from pure idle with both bank clips enabled at weight 0, ready
				// for blending.
				_animation["idle"].enabled = true;
				_animation["idle"].time = 0;
				_animation["idle"].weight = 1;
				_animation["bank_left"].enabled = true;
				_animation["bank_left"].time = 0;
				_animation["bank_left"].weight = 0;
				_animation["bank_right"].enabled = true;
				_animation["bank_right"].time = 0;
				_animation["bank_right"].weight = 0;
			}

			// If we were folding out, but the fold has reached it's final position in the below if-clause, we consider is invisible.
			if (!_foldBehavior.IsFolding() &&  _foldBehavior.GetT() == 0 && _isVisisble)
			{
				SetVisible(false);
				AudioObject.Release(ref _audioObjectRocketLoop);
			}
		}

		// Hand things
		if (_isVisisble)
		{

			// Hand aim forwards
			_handTransform.LookAt(_handTransform.position - Vector3.forward, Vector3.up);


			// Make a new item to carry stupid fucking bomb, etc
			if (_spawnItem == null && !_foldBehavior.IsFolding())
			{
				// A new item is only spawned once the fold-out has finished; while the respawn
				// delay still runs, it stays inactive.
				_spawnItem = (GameObject)Instantiate(_path._dropObjectPrefab, _handTransform.position, Quaternion.identity);
				_spawnItem.transform.parent = _handTransform.transform;

				if (_spawnItemTimer > 0)
				{
					_spawnItem.SetActiveRecursively(false);
				}
			}


			if (_spawnItem != null)
			{
				_spawnItem.transform.LookAt(_spawnItem.transform.position + Vector3.right, transform.up);

				// if the timer is above 0, perform time logic
				if (_spawnItemTimer >= 0 && _spawnItemTimer - dt * MM.Get._enemyManager.GetMusicMod < 0)
				{
					// On the update the timer crosses zero the hand folds out and the item's
					// children are turned on, while the item itself stays inactive until the drop
					// activates it.
					_handFoldBehavior.ForceFoldOut();
					_spawnItem.SetActiveRecursively(true);
					_spawnItem.active = false;
				}


				_spawnItemTimer -= dt * MM.Get._enemyManager.GetMusicMod;
			}
		}



		// Move enemy if we are not folding.
		if (_isMoving)
		{
			// Movement pauses during folding. T grows by speed over curve length: at speed 5 on a
			// 50-unit curve that is 0.1 per second, so a run takes 10 seconds before the music
			// modifier.
			if (!_foldBehavior.IsFolding())
			{
				// propagate our _positionT
				_positionT += (_path._backwards ? -1 : 1) * _speed / _spline.GetLength() * dt * MM.Get._enemyManager.GetMusicMod;

				// If we have now reached the end, and we need to respawn.
				if (_positionT >= 1 && !_path._backwards)
				{
					// At the end of a forward run the enemy folds away, parks at T 1, and arms the
					// respawn wait; the next run starts again from T 0.
					_foldBehavior.ForceFold();
					_positionT = 1;
					_nextPositionT = 0;
					_waitTimer = _path._respawnWaitTimeInSeconds;
					_isMoving = false;
				}
				if (_positionT <= 0 && _path._backwards)
				{
					// Mirror of the forward case: a backwards run ends at T 0 and restarts from T
					// 1.
					_foldBehavior.ForceFold();
					_positionT = 0;
					_nextPositionT = 1;
					_waitTimer = _path._respawnWaitTimeInSeconds;
					_isMoving = false;
				}




				// Drops happen only while alive, visible and on the straight part, so the timer
				// doesn't advance on the bends.
				if (_isInPlayerLayer && !_isDead && _isVisisble)
				{
					_dropTimer += dt * MM.Get._enemyManager.GetMusicMod;
					if (_dropTimer > _path._dropFrequency)
					{
						// Subtracting instead of zeroing keeps the overshoot, so drops stay on a
						// fixed rhythm.
						_dropTimer -= _path._dropFrequency;

					
						// Moving the item to the level root before activating it lets it fall on
						// its own, independent of the hand.
						_spawnItem.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
						_spawnItem.active = true;
						Bomb bomb = _spawnItem.GetComponent<Bomb>();
						if (bomb != null)
						{
							bomb.Init(_spawnItem.transform.position, Vector3.zero, 0f, false, false);
							bomb._speed = (Vector3.down * 5);
							bomb._explodeOnImpactWithPlayer = true;

						}
						_spawnItem = null;
						// The next item stays hidden for the drop interval minus one second: with
						// _dropFrequency 1.5 it is revealed 0.5 s after the drop, and with 1 or
						// less the reveal comes on the next update.
						_spawnItemTimer = Mathf.Max(_path._dropFrequency - 1, 0);
					}



					// Do the animation before the actualt drop timer, so that the animation's key frame is allude coinsiding on the drop timer.
					float animTickTimer = _dropTimer - _path._dropFrequency + (((float)DROP_BOMB_ON_FRAME)/30) / _animation["drop_bomb"].speed;

					// The offset is non-negative from the moment the time left to the drop equals
					// the clip time up to frame 17: at clip speed 2 that is 17/30/2 ≈ 0.28 s
					// before the drop. The overshoot is handed to CrossFadeAnim.
					if (animTickTimer >= 0 && !_animation.IsPlaying("drop_bomb"))
					{
						CrossFadeAnim("drop_bomb", 0.1f, animTickTimer);
					}


				}
			}



			// Causel end logic
			if (_isDead)
			{
				// Each axis of the fall heading moves toward the target by at most 3 per second,
				// so the fall bends gradually.
				_deadStartTangent.x = Mathf.Clamp(_deadTargetTangent.x, _deadStartTangent.x - dt * 3, _deadStartTangent.x + dt * 3);
				_deadStartTangent.y = Mathf.Clamp(_deadTargetTangent.y, _deadStartTangent.y - dt * 3, _deadStartTangent.y + dt * 3);
				_deadStartTangent.z = Mathf.Clamp(_deadTargetTangent.z, _deadStartTangent.z - dt * 3, _deadStartTangent.z + dt * 3);

				// Spin is 450 to 600 degrees per second, picked in Kill.
				_deadAngle += _deadAngleIncrement * dt;


				// Fall speed starts at 30 from Kill and gains 4 per second, capped at 60.
				_deadSpeed += 4 * dt;
				_deadSpeed = Mathf.Min(_deadSpeed, 60);

				transform.position += _deadStartTangent * _deadSpeed * dt;
				_graphics.transform.rotation = Quaternion.LookRotation(_deadStartTangent, Quaternion.AngleAxis(_deadAngle, _deadStartTangent) * Vector3.up);
			}
			else
			{
				Vector3 pos, t;
				// The tangent is flipped on backwards paths so it always points along the
				// direction of travel.
				_spline.Evaluate(_positionT, out pos, out t);

				t *= _path._backwards ? -1 : 1;

				_isInPlayerLayer = Mathf.Abs(t.z) < 0.1f;
						
				// Turn off the drop bomb if we are not in a good position
				if (!_isInPlayerLayer)
				{
					// Off the straight part, a playing drop animation fades out at 3 weight per
					// second.
					_animation["drop_bomb"].weight -= dt * 3 * MM.Get._enemyManager.GetMusicMod;
				}



				// Distances along the curve to the middles of segments 2 and 4 (indices 1 and 3),
				// which round past the left and right anchors.
				float closestDistFromStart = _spline.GetSegmentLength(0) + _spline.GetSegmentLength(1) * 0.5f;
				float closestDistFromEnd = _spline.GetLength() - _spline.GetSegmentLength(4) - _spline.GetSegmentLength(3) * 0.5f;


				// Each bend weight is 1 at that middle and falls linearly to 0 one full segment
				// length away: with segment 2 of length 4, a point 2 units from its middle gets
				// 0.5.
				float curve1T = Mathf.Clamp01(1 - Mathf.Abs(_positionT * _spline.GetLength() - closestDistFromStart)/(_spline.GetSegmentLength(1) * 0.5f * 2));
				float curve2T = Mathf.Clamp01(1 - Mathf.Abs(_positionT * _spline.GetLength() - closestDistFromEnd)/(_spline.GetSegmentLength(3) * 0.5f * 2));


				// For some reason, the changes dont allways take in the end. this forces a more intense curve in combination with matching roll.
				float curveT = Mathf.Pow(Mathf.Max(curve1T, curve2T), 0.85f);

				
				// The bank direction follows the half of the curve: the first half uses the
				// enter-foreground flag and the second half the exit flag, and running backwards
				// flips the sign again.
				if (!(_positionT < 0.5f ? _path._enterForeground : _path._exitForeground))
				{
					curveT *= -1;
				}
				if (_path._backwards) 
				{
					curveT *= -1; 
				}

				// Edge-triggered: the bank sound plays when curveT becomes nonzero and is re-armed
				// once it returns to zero.
				if (Mathf.Abs(curveT) > 0)
				{
					if (!_bankingPlaySound)
					{
						MM.Get._audioManager.PlaySound(_audioRocketBank, false, _graphics.transform);
					}
					_bankingPlaySound = true;
				}
				else
				{
					_bankingPlaySound = false;
				}

				// A bank clip gets at most 0.7, and idle takes the rest so the weights sum to 1:
				// curveT 1 gives bank_left 0.7, bank_right 0 and idle 0.3.
				_animation["bank_left"].weight = Mathf.Clamp01(curveT * 0.7f);
				_animation["bank_right"].weight = Mathf.Clamp01(-curveT * 0.7f);
				_animation["idle"].weight = 1 - _animation["bank_left"].weight - _animation["bank_right"].weight;


				transform.position = pos;
				_graphics.transform.rotation = Quaternion.LookRotation(t, Vector3.up);


				// Kill enemy if we collide
				if (_collisionAABB.GetHorizontalCollision() != 0 || _collisionAABB.GetVerticalCollision() != 0)
				{
					Kill();
				}

			}

			// Update aabb and kill enemy if we collide with something EVIL
			_aabb._position = transform.position;
			// The box is 0.5 wide when the body faces along ±z and 1.5 when it faces across z.
			_aabb._extents.x = Mathf.Lerp(0.5f, 1.5f, Mathf.Clamp01(1 - Mathf.Abs(Vector3.Dot(_graphics.transform.forward, Vector3.forward))));
			_aabb._extents.y = 0.75f;
			_aabb._extents.z = 0.75f;

			if (!_isDead)
			{
				// Only a live enemy tests the world. The result is read by the collision check on
				// the next update.
				_collisionAABB.SetStartupValues();
				_collisionAABB.WorldCollision();
			}
		}

		_rocketEffectsTransform.position = _rocketEffectsTargetTransform.position;
		_rocketEffectsTransform.rotation = _rocketEffectsTargetTransform.rotation;
		

		if (EditorInterface.Get._layerCollision)
		{
			_aabb.RenderWireframe(Color.red);
		}




		updateAnimRedirects ();


	}



	/// <summary>
	/// Besides the graphics, this turns every emitter under the rocket effects on or off, including
	/// the death smoke.
	/// </summary>
	public override void SetVisible (bool b)
	{
		_isVisisble = b;
	
		_graphics.SetActiveRecursively(b);

		// Do since we cant have sub particles with active set to false. yes, yes. and just FYI ".transform" forces the getter to get the component.. ahh speed.. but nvm..
		_rocketEffectsTransform.transform.FindChild("_Graphics").gameObject.SetActiveRecursively(b);
		ParticleEmitter[] emitters = _rocketEffectsTransform.GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter emitter in emitters)
		{
			emitter.emit = b;
		}
	}

	/// <summary>
	/// A second call returns immediately, so the death is set up only once per run.
	/// </summary>
	public override void Kill ()
	{
		if (_isDead)
		{
			return;
		}
		if (_lifeBar)
		{
			// Shows the health fraction, e.g. 2 of 4 as 0.5.
			_lifeBar._value = _health / _startHealth;
			_lifeBar.LightUp();
		}
		if (_despawnEffect)
		{
			GameObject temp = MM.Get._prefabPoolManager.GetInstance(_despawnEffect, _aabb._position, Quaternion.identity);
			temp.transform.parent = transform.parent;
		}
		MM.Get._audioManager.PlaySound(_audioDie[Random.Range(0, _audioDie.Length)], false, _graphics.transform);
		_isDead = true;

		MM.Get._enemyManager.RemoveEnemy(this);
		AudioObject.Release(ref _audioObjectRocketLoop);

		// Setup death animation when dead
		_deadSpeed = 30;
		_deadAngle = 0;
		// Spin speed is 450 to 600 degrees per second.
		_deadAngleIncrement = Random.Range(0.75f, 1f) * 600;
		_deadStartTangent = _graphics.transform.forward;
		float circleAngle = Random.Range(0, 2 * Mathf.PI);
		float angleSpreadMagnitude = Random.Range(0f, 4f);
		float downAngleMagnitude = Random.Range(5f, 10f);

		Vector3 angleSpreadVector = Vector3.zero;
		angleSpreadVector.x = Mathf.Cos(circleAngle) * angleSpreadMagnitude;
		angleSpreadVector.y = Mathf.Sin(circleAngle) * angleSpreadMagnitude;

		// The fall target points mostly toward -z (weight 5 to 10), with a unit push along +x, or
		// -x on backwards paths, plus an xy spread of up to 4 in a random direction, normalized.
		_deadTargetTangent = ((Vector3.back * downAngleMagnitude) + (Vector3.right * (_path._backwards ? -1 : 1)) + angleSpreadVector).normalized;

		_deadSmoke.emit = true;
	}
}
