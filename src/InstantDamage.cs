/*
 * Deals its Damage to things it touches for a short window of fixed steps, then disables its
 * collider. Reset reopens the window so pooled instances can be reused. OnTouch deals damage on
 * collision enter. The optional crook mode also scans a sphere for Crook components on each fixed
 * step.
 */
using UnityEngine;

public class InstantDamage : CollisionBehavior, IPrefabPoolObject, ICollisionBehaviour
{	
	public Damage _damage;
	public int _numberOfFrames = 1;
	public CollisionBehavior.Type _type = new CollisionBehavior.Type();
	[HideInInspector]
	public bool _crookBombHack = false;
	

	
	private int _startFrames;
	private bool _active = true;
	
	private int _mask = 0;
	private float _radius = 0.0f;
	
	
	CollisionBehavior.Type ICollisionBehaviour._type { 
			get { return _type; } 
	}
	void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionArgs args) {
		if (args._collisionType != CollisionType.enter) {
			return;
		}
		
		// _onlyPlayer is checked first, so it wins when both player flags are set.
		if((icb is IDamageable) && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage)) {
			if(_damage._onlyPlayer) {
				if(icb is PlayerBase) { //Cannot comapare objects its actually a script...
					(icb as IDamageable).TakeDamage(_damage);
				}
			}
			else {
				if(_damage._ignorePlayer) {
					if(icb is PlayerBase == false) {
						(icb as IDamageable).TakeDamage(_damage);
					}
				}
				else {
					(icb as IDamageable).TakeDamage(_damage);
				}
			}
		}
	}
	/// <summary>
	/// The configured frame count is saved before Reset, which restores it on every reuse.
	/// </summary>
	void Awake () {
		_startFrames = _numberOfFrames;
		RegisterListner(this);
		Reset();
	}
	
	public override void Start() {
		base.Start();
		if(_crookBombHack) {
			_mask = 1 << LayerMask.NameToLayer("CollisionBehaviour") |
			        1 << LayerMask.NameToLayer("Enemy");
			
			SphereCollider col = GetComponent<SphereCollider>();
			if(col) {
				_radius = col.radius;
			}
		}
	}
	
	public void SetPrefab(GameObject prefab) {
	}
	
	public void Reset() {
		_numberOfFrames = _startFrames;
		_active = true;
		
		if(collider) {
			collider.enabled = true;
		}
	}
	
	
	/// <summary>
	/// The first fixed step after Reset only clears _active, and counting starts on the next one.
	/// So _numberOfFrames 1 keeps the collider on for two fixed steps before disabling it.
	/// </summary>
	public void FixedUpdate() {
		if(_active) {
			_active = false;
			return;
		}
		
		if(_numberOfFrames > 0) {
			if(_crookBombHack) {
				// Uses the SphereCollider radius read in Start. The first Crook found on a
				// collider's parent is damaged, and the window closes at once.
				Collider[] cols = Physics.OverlapSphere(transform.position, _radius, _mask);
				foreach(Collider col in cols) {
					if(col.transform.parent != null) {
						Crook crook = col.transform.parent.GetComponent<Crook>();
						if(crook) {
							crook.TakeDamage(_damage);
							_numberOfFrames = 0;
							break;
						}
					}
				}
			}
			
			
			_numberOfFrames = Mathf.Max(_numberOfFrames - 1, 0);
			if(collider && _numberOfFrames == 0) {
				collider.enabled = false;
			}
		}
	}
}
