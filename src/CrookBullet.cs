/*
 * A projectile with two phases. On the map it waits 1.5 s, then flies forward and spins,
 * sphere-casting each frame. Damageable listeners it hits take _damage, while a Crook sends it
 * back off the map. Off the map it speeds up along its forward axis until its timer runs out, then
 * detaches its trail and destroys itself. Init must run after spawning to set the phase, the
 * timers, the trail and the looping sound.
 */
using UnityEngine;

public class CrookBullet : PidBehaviour, ICollisionBehaviour {

public Transform _trailPrefab;
public Damage _damage;
public AudioClip _idleSound;
public AudioClip _bounceSound;

private AudioObject _idleObject;

private Transform _currentTrail;
private bool _onMap;
private float _fireSpeed;
private float _fireAngle;
private float _fireAngleIncrement;
private Vector3 _fireStartTangent;
private Vector3 _fireTargetTangent;


private float _mapTimer;
private float _delay;
private float _speed;

public void Init(Vector3 mapPos, float mapDir, float speed, bool onMap) {
	_speed = speed;
	_onMap = onMap;
	// Lifetime in seconds: 5 on the map and 1.5 otherwise; a bounce off a Crook later resets it to
	// 3.
	_mapTimer = _onMap ? 5.0f : 1.5f;
	
	if (_onMap) {
		transform.position = mapPos;
		transform.eulerAngles = new Vector3(0, mapDir * 90.0f);
		transform.localScale *= 2.0f;
		
		_delay = 1.5f;
	}
	
	AddTrail();
	if (_onMap) {
		// Widens the trail to match the doubled scale of map bullets.
		_currentTrail.GetComponent<TrailRenderer>().startWidth *= 2;
	}

	CollisionBehavior cb = transform.Find("Collision").GetComponent<CollisionBehavior>();
	cb.RegisterListner(this);
	cb.AcceptsCategory(CollisionBehavior.Category.damage);
	
	_idleObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform);
}

private void AddTrail() {
	_currentTrail = (Transform)Instantiate(_trailPrefab, transform.position, transform.rotation);
	_currentTrail.parent = transform;
}

public override void Update() {
	if (PidTimer._isPaused) {
		return;
	}
	float curDeltaTime = PidTimer._deltaTime;
	
	if (!_onMap) {
		// Speed grows by 4 per second up to 60 and the step is scaled by 30, so after 1 s the
		// bullet moves 4 × 30 = 120 units per second.
		_fireSpeed += 4f * curDeltaTime;
		_fireSpeed = Mathf.Min(_fireSpeed, 60.0f);
		
		transform.position = transform.position + (transform.forward * _fireSpeed * curDeltaTime * 30f);

		_mapTimer -= curDeltaTime;
		
		if (_mapTimer <= 0) {
			// Unparenting the trail first lets it outlive the destroyed bullet.
			_currentTrail.parent = null;
			Destroy(gameObject);
		
		}
	} else {
		
		
		_delay -= curDeltaTime;
		
		if (_delay > 0) {
			return;	
		}
		
		Vector3 startPos = transform.position;
		transform.position += transform.forward * curDeltaTime * _speed;
		transform.Rotate(Vector3.forward * curDeltaTime * 50);
		
		_mapTimer -= curDeltaTime;
		
		// The cast starts half a unit behind the previous position and reaches one unit past the
		// new one, so it covers this frame's whole step with radius 0.2.
		RaycastHit[] hits = Physics.SphereCastAll(startPos - transform.forward * 0.5f, 0.2f, (transform.position - startPos).normalized, (transform.position - startPos).magnitude + 1.0f, Masks.Get("CollidableBehaviour") | (1 << LayerMask.NameToLayer("Enemy")));
		foreach (RaycastHit hit in hits) {
			CollisionBehavior colbeh = hit.transform.GetComponent<CollisionBehavior>();
			if (colbeh && colbeh.GetListener != this && colbeh.GetListener is IDamageable) {
				if (colbeh.GetListener is Crook) {
					_onMap = false;
					_mapTimer = 3.0f;
						
					Vector3 refl = Vector3.Reflect(transform.forward, hit.normal);
					// The reflected Z is forced negative, no larger than minus its own size and no
					// larger than a random value from the range.
					refl.z = Mathf.Min(Random.Range(-0.3f, -0.7f), -Mathf.Abs(refl.z));	
					transform.forward = refl;
					MM.Get._audioManager.PlaySound(_bounceSound, false, transform);
				} else {
					((IDamageable)colbeh.GetListener).TakeDamage(_damage);
				}
			}
		}
		
		if (_mapTimer <= 0) {
			_currentTrail.parent = null;
			Destroy(gameObject);
		}	
	}
}

public override void OnDestroy() {
	// Releases the looping idle sound started in Init.
	AudioObject.Release(ref _idleObject);
}

#region ICollisionBehaviour implementation
public CollisionBehavior.Type _type {
	get {
		return CollisionBehavior.Type.bullet;
	}
}

public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {}
#endregion

}
