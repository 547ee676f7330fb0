/*
 * A breakable block that shatters when a gravity grape's position enters its box or a gravity
 * beam's box overlaps it. ResolveReferences must run before Update, because it builds _aabb and
 * finds the child objects. Breaking fires event connections, saves a flag, detaches the broken
 * pieces and smoke, triggers any item spawner, plays a sound and destroys the block. Start removes
 * blocks already broken in the saved state, unless _alwaysRespawn is set.
 */
using UnityEngine;

public class GravityBlock : PidBehaviour, IInstanceReferencee {
	public SpawnOnDestroy _itemSpawner;
	
	public bool _alwaysRespawn = false;
	
	GameObject _collision;
	Transform _smoke;
	GameObject _broken;
	
	bool _removed = false;
	
	BVAABB _aabb;
	
	public AudioClip[] _audioBreak;
	
	public override void Start () {
		// The flag is keyed by this object's save ID; AnimateDeath sets the same flag.
		if(!_alwaysRespawn && MM.Get._gameState.GetFlag(GetComponent<SaveObjectScript>().GetID())) {
			Destroy(this.gameObject);
		}
		
		if(_broken) {
			_broken.SetActiveRecursively(false);
		}
	}
	
	public void ResolveReferences() {
		_collision = transform.Find("_Collision").gameObject;
		_aabb = new BVAABB();
		_aabb._position = transform.position;
		// The box is fixed at the block's position at resolve time and does not follow later
		// movement.
		_aabb._extents = _collision.GetComponent<BoxCollider>().extents;
		
		_broken = transform.Find("_Broken").gameObject;
		
		_broken.SetActiveRecursively(false);
		
		_smoke = transform.Find("Smoke");
	}
	
	public override void Update() {
		if(PidTimer._isPaused || _removed) {
			return;
		}
		
		// Grapes are tested as single points against the box.
		foreach(GravityGrape g in GravityGrape._ALL_GRAPES) {
			if(_aabb.Contains(g.transform.position)) {
				AnimateDeath();
				return;
			}
		}
		
		foreach(GravityBeam beam in GravityBeam._ALL_BEAMS) {
			if(_aabb.Intersects(beam.OBB)) {
				AnimateDeath();
				return;
			}
		}
	}

	private void AnimateDeath() {
		// This guard makes the break effects run only once.
		if(_removed) {
			return;
		}
		
		_removed = true;
		
		EventScript es = GetComponent<EventScript>();
		
		if(es != null) {
			es.TriggerEventConnections();
		}
		
		MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(), true);
	
		// The broken pieces are reparented so they survive this object's destruction.
		_broken.transform.parent = transform.parent;
		_broken.SetActiveRecursively(true);
		
		if(_smoke) {
			_smoke.parent = transform.parent;
			// Smoke stops emitting new particles but stays behind with its current ones.
			_smoke.particleEmitter.emit = false;
		}
		
		if(_itemSpawner != null) {
			_itemSpawner.OnDeath(transform.position);
		}
		
		MM.Get._audioManager.PlaySound(_audioBreak[Random.Range(0, _audioBreak.Length)], false, transform.position);
		
		Destroy(this.gameObject);
	}
	
	public CollisionBehavior.Type _type {
		get { return CollisionBehavior.Type.noType; }
	}
}
