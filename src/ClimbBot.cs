/*
 * A wall crawler that walks along static and moving surfaces, wraps around inner and outer
 * corners, and fires at intervals while a player is within 20 units. It keeps its own surface
 * point _pos together with a down and a move direction. Each Update probes for a wall ahead, then
 * ground below, then the face behind an edge. After a change it waits 0.1 s before probing again.
 * A hurt or an active music box freezes it.
 */
using UnityEngine;

public class ClimbBot : EnemyBase {

	public float _fireInterval = 1.0f;
	
	public float _moveSpeed = 1.0f;
	private Vector3 _moveDir = new Vector3(1.0f, 0.0f, 0.0f);
	private Vector3 _downDir = new Vector3(0.0f, -1.0f, 0.0f);
	private float _dir = 1.0f;
	private float _turnTime = 0.0f;
	private int _mask;
	private Vector3 _pos;
	private float _fireTime = 0.0f;
	private Transform _firePos;
	private float _hurtTimer;
	
	public AudioClip _audioWalk;
	public AudioClip _audioTurn;
	public AudioClip _audioTurnContract;
	private AudioObject _audioObjectWalk;
		
	// Use this for initialization
	public override void Start () {
		base.Start();
		
		_mask = (1 << LayerMask.NameToLayer("Static")) |
				(1 << LayerMask.NameToLayer("MovingPlatform")) |
				(1 << LayerMask.NameToLayer("MovableObject"));
		
		_downDir = -transform.up;
		_moveDir = -transform.right;
		
		// Picks the winding: if the move direction is not down rotated +90° about z, the bot goes
		// the other way. For example, down (0,-1,0) rotates to (1,0,0), so a move of (-1,0,0)
		// yields -1.
		if((Quaternion.AngleAxis(90f, Vector3.forward) * _downDir - _moveDir).sqrMagnitude > 1f)
			_dir = -1f;
		
		_pos = transform.position;
		
		_firePos = transform.FindChild("climbot_Head/bulletPos");
		
		_animation = transform.FindChild("_Graphics").GetComponent<Animation>();
		
		RegisterCollisionBehavior(this, CollisionBehavior.Category.damage | CollisionBehavior.Category.pressure);
		
		_animation["hurt"].layer = 2;
		_animation["hurt"].wrapMode = WrapMode.Once;
		_animation["hurt"].blendMode = AnimationBlendMode.Additive;
		
		_audioObjectWalk = MM.Get._audioManager.PlaySound(_audioWalk, true, transform);
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release(ref _audioObjectWalk);
	}
	
	// Update is called once per frame
	public override void Update () {
		float dt = PidTimer._deltaTime;

		_hurtTimer = Mathf.Max(_hurtTimer - dt, 0.0f);

		if (_hurtTimer > 0.0f || MM.Get._enemyManager.ActiveMusicBox)
		{
			return;
		}

		_pos = _pos + _moveDir * _moveSpeed * dt;
		
		Quaternion targetRot = Quaternion.LookRotation(_moveDir, -_downDir);
		
		bool turned = false;
		
		if(_turnTime > 0f)
			_turnTime -= dt;
		else
		{
			RaycastHit hit;
			// A wall ahead closer than 0.1 becomes the new floor. A wall farther away, up to 0.7,
			// blends the pose toward it, half-way at a distance of 0.4.
			if(Physics.Raycast(_pos - _moveDir * 0.1f - _downDir * 0.1f, _moveDir, out hit, 0.7f, _mask))
			{
				if(hit.distance < 0.1f)
				{
					_pos = hit.point + _downDir * 0.1f;
					_downDir = -hit.normal;
					_moveDir = (Quaternion.AngleAxis(90f * _dir, Vector3.forward) * _downDir);
					_turnTime = 0.1f;
					turned = true;
				}
				else
				{
					Vector3 wallDir = (Quaternion.AngleAxis(90f * _dir, Vector3.forward) * -hit.normal);
					Quaternion wallRot = Quaternion.LookRotation(wallDir, hit.normal);
					targetRot = Quaternion.Slerp(wallRot, targetRot, (hit.distance - 0.1f)/0.6f);
				}
			}
			else if(Physics.Raycast(_pos - _downDir * 0.1f, _downDir, out hit, 0.2f, _mask))
			{
				_pos = hit.point;
				// A turn counts only when the floor normal has actually changed.
				if((_downDir - -hit.normal).sqrMagnitude > 0.01f)
				{
					_turnTime = 0.1f;
					turned = true;
				}
				_downDir = -hit.normal;
				_moveDir = (Quaternion.AngleAxis(90f * _dir, Vector3.forward) * _downDir);
			}
			else if(Physics.Raycast(_pos + _downDir * 0.1f + _moveDir * 0.1f, -_moveDir, out hit, 0.2f, _mask))
			{
				// With nothing ahead or below, the bot is at an outer edge: a short backward ray
				// finds the face past the edge, and the bot wraps onto it.
				_pos = hit.point - _downDir * 0.1f;
				_downDir = -hit.normal;
				_moveDir = (Quaternion.AngleAxis(90f * _dir, Vector3.forward) * _downDir);
				_turnTime = 0.1f;
				turned = true;
			}
		}
		
		if(_downDir.y < -0.5f) 
			_animation.CrossFade("flat", 0.1f);
		else if(_downDir.y > 0.5f)
			_animation.CrossFade("upside_down", 0.1f);
		else if(_moveDir.y > 0.5f)
			_animation.CrossFade("up", 0.1f);
		else
			_animation.CrossFade("down", 0.1f);

		if(turned)
		{
			if(_animation.IsPlaying("up"))
				MM.Get._audioManager.PlaySound(_audioTurnContract, false, transform);
			else
				MM.Get._audioManager.PlaySound(_audioTurn, false, transform);
		}
		
		// The extra 90° about y orients the model; rotation eases in at 3 per second while
		// position snaps.
		transform.rotation = Quaternion.Slerp(transform.rotation, 
			targetRot * Quaternion.AngleAxis(90f, Vector3.up), 3f * dt);
		
		transform.position = _pos - transform.up * 0.026f * transform.localScale.y;
		
		_aabb._position = transform.position;

		bool playerClose = false;
		foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
		{
			if((player.transform.position - transform.position).magnitude < 20f)
				playerClose = true;
		}
		
		_fireTime += dt;
		// The timer resets whether or not a player is near; an interval of 0 or less disables
		// firing.
		if(_fireTime > _fireInterval && _fireInterval > 0f)
		{
			if(playerClose)
				Fire();
			_fireTime = 0.0f;
		}
	}
	
	public override void TakeDamage(Damage damage)
	{
		base.TakeDamage(damage);

		// Hurt plays additively on layer 2 and stops movement for the clip's length.
		if (_health != 0.0f && damage._amount > 0.0f)
		{
			_animation.Play("hurt");
			_hurtTimer = _animation["hurt"].length;
		}
	}
	
	private void Fire(){
		BulletBuilder.Get.Create(BulletBuilder.BulletType.NORMAL, _firePos.position, -transform.right);
	}
}
