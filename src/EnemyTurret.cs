/*
 * Runs a stationary turret that fires a bullet every _fireInterval seconds while active and while
 * any player is within 20 units. It starts a charge-up clip so that the clip ends at the moment of
 * firing. With _doesRespawn set, Kill hides the turret for 5 seconds instead of removing it, and
 * Update restores it.
 */
using UnityEngine;

public class EnemyTurret : EnemyBase {
	public Transform _stick;
	public BulletBuilder.BulletType _bulletType = BulletBuilder.BulletType.FLOATING;
	public float _fireInterval = 1.0f;
	public bool _active = true;
	public bool _doesRespawn;
	
	private float _fireTime;
	private bool _isPlayingAnimation;
	private Quaternion _stickRotation;
	/// <summary>
	/// Length of the charge_up clip, used to start it that many seconds before a shot.
	/// </summary>
	private float _chareUpTime;
	private GameObject _collider;
	private FoldBehavior _fold;
	private float _respawnTimer;
	
	public AudioClip _audioCharge;
	
	public virtual void OnActivateEvent(EventAction ea) {
		if (ea.eventType == EventAction.EventActionType.Activate) {
			_active = true;
		} else if (ea.eventType == EventAction.EventActionType.Deactivate) {
			_active = false;
		} else {
			// Any event type other than Activate or Deactivate toggles the state.
			_active = !_active;
		}
	}
	
	// Use this for initialization
	public override void Start () {
		MM.Get._enemyManager.AddEnemy(this);
		
		RegisterCollisionBehavior(this, CollisionBehavior.Category.damage);
		
		_animation = transform.FindChild("_Graphics").GetComponent<Animation>();
		_animation["charge_up"].wrapMode = WrapMode.Loop;
		_animation["hurt"].wrapMode = WrapMode.Once;
		_animation["hurt"].layer = 1;
		_chareUpTime = _animation["charge_up"].length;
		_fireTime = 0.0f;
		_isPlayingAnimation = false;
		
		_health = _startHealth;
		_stickRotation = _stick.localRotation;
		
		_aabb._position = transform.position;
		
		_collider = transform.Find("_Collision").gameObject;
		_fold = transform.Find("_Graphics").GetComponent<FoldBehavior>();
	}
	
	// Update is called once per frame
	public override void Update () {
		// While it is dead and set to respawn, Update only counts down, so it neither charges nor
		// fires; at zero, health, the life bar, the graphics and the collider come back and the
		// fold plays out from 0.
		if (_doesRespawn && _dead) {
			_respawnTimer -= PidTimer._deltaTime;
			if (_respawnTimer <= 0.0f) {
				_dead = false;
				_health = _startHealth;
				if(_lifeBar) {
					_lifeBar._value = 1.0f;
				}
				_fold.gameObject.SetActiveRecursively(true);
				_collider.gameObject.active = true;
				_fold.SetT(0);
				_fold.FoldOut();
			}
			return;
		}
		
		bool playersInRange = false;
		foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
			if((pb._aabb._position - transform.position).magnitude < 20.0f) {
				playersInRange = true;
			}
		}
		
		// The fire timer stands still while the enemy manager reports an active music box.
		if (!MM.Get._enemyManager.ActiveMusicBox) {
			_fireTime += PidTimer._deltaTime;
		}
		// The timer and the animation flag reset every interval even when no shot is fired.
		if(_fireTime > _fireInterval) {
			if(playersInRange && _active) {
				Fire();
			}
			_fireTime = 0;
			_isPlayingAnimation = false;
		}
		
		// Example: interval 1.0 and charge 0.4 start the clip once _fireTime passes 0.6; the flag
		// stops it restarting every frame until the shot clears it.
		if(!_isPlayingAnimation && _active && playersInRange && _fireTime + _chareUpTime > _fireInterval) {
			CrossFadeAnim("charge_up");
			MM.Get._audioManager.PlaySound(_audioCharge, false, transform.position);
			_isPlayingAnimation = true;
		}
	}
	
	/// <summary>
	/// Puts the stick back to its Start rotation after each frame's animation.
	/// </summary>
	public override void LateUpdate() {
		if(_stick.localRotation != _stickRotation) {
			_stick.localRotation = _stickRotation;
		}
	}
	
	private void Fire() {
		CrossFadeAnim("fire");
		// The bullet spawns half a unit, scaled by localScale.x, along -_stick.right and travels
		// that way; for 0.5 s it ignores this turret's collision.
		BulletBase bullet = BulletBuilder.Get.Create(_bulletType, _stick.position - _stick.right * 0.5f * transform.localScale.x, -_stick.right);
		bullet._effectScale = transform.localScale.x;
		bullet._ignoreICB = this;
		bullet._ignoreICBTimer = 0.5f;
	}
	
	public override void TakeDamage(Damage damage) {
		base.TakeDamage(damage);
		if(_health != 0.0f) {
			_animation.Blend("hurt");
		}
	}
	
	public override void Kill() {
		if(!_doesRespawn) {
			base.Kill();
		} else {
			// Respawning turrets play the death effects here but keep the object, hiding the
			// graphics and collider and setting the life bar to 0.
			_dead = true;
			_health = 0;
			
			if(_lifeBar) {
				_lifeBar._value = _health / _startHealth;
				_lifeBar.LightUp();
			}
			
			if(_despawnEffect) {
				GameObject obj = MM.Get._prefabPoolManager.GetInstance(_despawnEffect, _aabb._position, Quaternion.identity);
				obj.transform.parent = transform.parent;
			}
			
			if(_deathSound) {
				MM.Get._audioManager.PlaySound(_deathSound, false, _aabb._position);
			}
			
			SpawnOnDestroy sod = GetComponent<SpawnOnDestroy>();
			if(sod) {
				sod.OnDeath(_aabb._position + transform.up);
			}
			
			_respawnTimer = 5.0f;
			_fold.gameObject.SetActiveRecursively(false);
			_collider.gameObject.active = false;
		}
	}
}
