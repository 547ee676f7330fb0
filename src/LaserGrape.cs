/*
 * Moves a thrown projectile under gravity and air drag. When it hits collidable geometry, it
 * spawns a LaserBeam at the hit point facing out along the surface normal and destroys itself.
 * Initialize must run first: it sets the throw velocity from the owner, and it creates the beam at
 * once if the short path from the owner's centre to the release point is blocked. Otherwise the
 * projectile flies for up to 5 seconds and raycasts each step, so it does not skip past surfaces.
 * FindParent looks up the hit object's hierarchy for a moving platform and a collision handler.
 */
using UnityEngine;
using System.Collections;

public class LaserGrape : MonoBehaviour
{
	public const float _GRAVITY = 30;

	public GameObject _laserObjectNormal;

	public AudioClip _audioFuse;
	private AudioObject _audioObjectFuse;

	[HideInInspector] private int _mask;
	[HideInInspector] public Vector3 _standardSpeed = new Vector3(5, 3, 0);
	[HideInInspector] public float _gravityMod = 1.0f;
	[HideInInspector] public float _airFriction = 10.0f;


	private float _lifeTime;
	private Vector3 _speed = new Vector3(3, 3, 0);

	private GameObject _trailEffect;

	private void Awake()
	{
		_speed = Vector3.zero;

		_mask = Physics.DefaultRaycastLayers;

		Transform t = transform.Find("TrailEffect");
		if(t)
		{
			_trailEffect = t.gameObject;
		}
	}
	
	public void Initialize(PlayerBase owner, float throwDir, bool throwDown, Vector3 aimDir) {

		// The release-point test checks only the Static and Dynamic layers; flight uses the
		// Collidable mask.
		_mask = (1 << LayerMask.NameToLayer("Static")) |
				(1 << LayerMask.NameToLayer("Dynamic"));

		Vector3 startPoint;

		Vector3 endPoint = startPoint = owner._aabb._position;
		if( throwDown )
		{
			// A downward throw releases at the bottom of the owner's box at 9 units a second
			// downward plus the owner's vertical speed.
			endPoint.y -= owner._aabb._extents.y;

			_speed = new Vector3(0, -9.0f + owner._speed.y, 0);
		}
		else
		{
			endPoint.x += throwDir * 0.6f;

			// An owner moving against the throw adds only half its speed: throwDir 1 with owner
			// speed.x -4 gives 5 - 2 = 3.
			float extraSpeed = owner._speed.x;
			if(Mathf.Sign(extraSpeed) != Mathf.Sign(throwDir))
			{
				extraSpeed *= 0.5f;
			}

			_speed = new Vector3(throwDir * _standardSpeed.x + extraSpeed, _standardSpeed.y + owner._speed.y * 0.5f, 0);
		}

		RaycastHit hit;
		Vector3 direction = (endPoint - startPoint).normalized;
		// The extra 0.01 of ray length lets a surface lying exactly at the release point still
		// count as a hit.
		if(Physics.Raycast(startPoint, direction, out hit, (endPoint - startPoint).magnitude + 0.01f, _mask) )
		{
			DynamicPlatform dynamicPlatform;
			CollisionBehavior collisionBehaviour;
			FindParent(hit.transform, out dynamicPlatform, out collisionBehaviour);
			if(CreateBeam(hit, collisionBehaviour, dynamicPlatform))
			{
				return;
			}
		}

		// Lifetime and fuse sound start only when the release did not already produce a beam.
		_lifeTime = 5.0f;
		transform.position = endPoint;

		_audioObjectFuse = MM.Get._audioManager.PlaySound(_audioFuse, false, transform);
	}

	public void OnDestroy()
	{
		AudioObject.Release(ref _audioObjectFuse);
	}

	private void Update()
	{
		if(PidTimer._isPaused)
			return;

		float deltaTime = PidTimer._deltaTime;

		_speed.y -= _GRAVITY * _gravityMod * deltaTime;

		// Drag only slows horizontal speed down to _standardSpeed.x in either direction; slower
		// throws keep their speed.
		if(_speed.x > _standardSpeed.x)
		{
			_speed.x = Mathf.Max(_speed.x - deltaTime * _airFriction, _standardSpeed.x);
		}
		if(_speed.x < -_standardSpeed.x)
		{
			_speed.x = Mathf.Min(_speed.x + deltaTime * _airFriction, -_standardSpeed.x);
		}

		// Total speed is capped at 20 units a second.
		if(_speed.magnitude > 20)
		{
			_speed = _speed.normalized * 20.0f;
		}

		Vector3 startPoint = transform.position;
		Vector3 endPoint = startPoint + _speed * deltaTime;

		RaycastHit hit;

		Vector3 direction = (endPoint - startPoint).normalized;
		if(Physics.Raycast(startPoint, direction, out hit, (endPoint - startPoint).magnitude, Masks.Get("Collidable")) )
		{
			DynamicPlatform dynamicPlatform;
			CollisionBehavior collisionBehaviour;
			FindParent(hit.transform, out dynamicPlatform, out collisionBehaviour);
			// If a collision callback declines the hit, the projectile keeps flying.
			if(CreateBeam(hit, collisionBehaviour, dynamicPlatform))
			{
				return;
			}
		}

		_lifeTime -= deltaTime;

		if(_lifeTime < 0)
		{
			Remove();
			return;
		}

		transform.position = endPoint;
	}
	
	private bool CreateBeam(RaycastHit hit, CollisionBehavior collisionBehaviour, DynamicPlatform dynamicPlatform)
	{
		// A handler with a laser callback decides the outcome alone: its return value is passed
		// back and no beam is made here.
		if(collisionBehaviour != null && collisionBehaviour._onLaserCollideCallback != null )
		{
			return collisionBehaviour._onLaserCollideCallback(this);
		}

		Quaternion rot = Quaternion.identity;

		// The normal is flattened to the z=0 plane and becomes the beam's up axis, which LaserBeam
		// reads as its firing direction.
		Vector3 normal = hit.normal;
		normal.z = 0;
		normal.Normalize();

		rot.SetLookRotation(Vector3.forward, normal);

		GameObject laser = (GameObject)Instantiate(_laserObjectNormal, hit.point, rot);
		laser.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		LaserBeam laserScript = laser.GetComponent<LaserBeam>();

		// On a moving platform the beam follows the platform's deltas and, through SetParent, ends
		// early once that parent is destroyed.
		if(dynamicPlatform != null)
		{
			laserScript._attachablePlatform = dynamicPlatform;
			laserScript.SetParent(dynamicPlatform.transform, collisionBehaviour);
		}

		if(hit.transform.parent != null)
		{
			GravityBlock gb = hit.transform.parent.GetComponent<GravityBlock>();
			if(gb != null)
			{
				laserScript.SetParent(hit.transform.parent, collisionBehaviour);
			}
		}
		
		Remove();
		return true;
	}


	public void RemoveOverTime()
	{
		StartCoroutine("RemoveOverTimeUpdate");
	}

	/// <summary>
	/// Shrinks the projectile and shortens its trail over 0.2 seconds of game time, then removes
	/// it.
	/// </summary>
	public IEnumerator RemoveOverTimeUpdate()
	{
		Vector3 startScale = transform.localScale;
		
		float time = 0;
		float timeEnd = 0.2f;
		while(time < timeEnd)
		{
			transform.localScale = Vector3.Lerp(startScale, Vector3.zero, time / timeEnd);

			if(_trailEffect)
			{
				_trailEffect.GetComponent<TrailRenderer>().time = Mathf.Lerp(0.5f, 0, time / timeEnd) ;
			}
			
			time += PidTimer._deltaTime;
			yield return 0;
		}
		
		Remove();
	}

	public void Remove()
	{
		AudioObject.Release(ref _audioObjectFuse);

		if(_trailEffect)
		{
			// A visible trail is detached so it outlives the Destroy below.
			if(_trailEffect.GetComponent<TrailRenderer>().isVisible)
			{
				_trailEffect.transform.parent = null;
			}
		}

		Destroy(gameObject);
	}
	
	/// <summary>
	/// Walks up from the hit transform through its ancestors, keeping the nearest DynamicPlatform
	/// and the nearest CollisionBehavior; either stays null if none is found.
	/// </summary>
	private void FindParent(Transform hitTransform, out DynamicPlatform dynamicPlatform, out CollisionBehavior collisionBehaviour)
	{
		dynamicPlatform = null;
		collisionBehaviour = null;
		while(hitTransform != null && (dynamicPlatform == null || collisionBehaviour == null))
		{
			if(dynamicPlatform == null)
			{
				dynamicPlatform = hitTransform.gameObject.GetComponent< DynamicPlatform >();
			}
			if(collisionBehaviour == null)
			{
				collisionBehaviour = hitTransform.gameObject.GetComponent< CollisionBehavior >();
			}
			hitTransform = hitTransform.parent;
		}
	}
}
