/*
 * Runs one laser beam from its spawn point along its local up axis. Each frame it raycasts to find
 * how far the beam may reach and moves the drawn length toward that at a fixed rate. It then sizes
 * the graphics and a trigger collider to match. Its width swells in, flickers, and collapses after
 * _lifeLength; at that point the collider is removed, so damage stops, and the object deletes
 * itself 0.25 seconds later. SetParent and an attached platform let it ride moving objects, and
 * OnTouch passes damage to whatever the collider reports.
 */
using UnityEngine;

public class LaserBeam : MonoBehaviour, ICollisionBehaviour
{
	private const float LaserWidth = 0.4f;
	public Damage _damage;

	public float _lifeLength = 1.0f;

	[HideInInspector] public float _length;
	private float _targetLength;
	[HideInInspector] public Vector3 _dir;
	private Quaternion _rot;
	private float _time;
	private Vector3 _pos;
	private Quaternion _deltaRot;
	private Transform _collision;

	public bool _clampAtEdge = true;

	private Vector3 _deltaPos = new Vector3(0, 0, 0);

	public float _maxLength = 10.0f;
	public float _width = 1.0f;

	private int _mask;

	[HideInInspector] public IAttachablePlatform _attachablePlatform;

	private Transform _parent;
	private CollisionBehavior _parentCB;
	private bool _hasParent = false;

	private Transform _beamBaseTransform;
	private Transform _beamBaseCtrlTransform;
	private Transform _beamRaysTransform;
	private Material _beamRaysMaterial;
	private Transform _ball;

	private ParticleEmitter _fastParticles;
	
	/// <summary>
	/// Starts the outer beam at zero width and registers this object as the listener of the child
	/// collider, so OnTouch receives its contacts.
	/// </summary>
	private void Awake()
	{
		_beamBaseTransform = transform.Find("_Graphics/ctrl_beamLaserOuter");
		_beamBaseTransform.localScale = new Vector3(0, 1, 1);
		
		_beamBaseCtrlTransform = transform.Find("_Graphics/ctrl_beamLaserOuter/ctrl_top");
		_beamBaseCtrlTransform.localPosition = new Vector3(0, 0, 0);

		_beamRaysTransform = transform.FindChild("_Graphics/rays");
		_beamRaysMaterial = _beamRaysTransform.renderer.material;

		_ball = transform.Find("_Graphics/ball");
		_collision = transform.Find("_Collision");
		_collision.GetComponent<CollisionBehavior>().RegisterListner(this);

		_fastParticles = transform.Find("_Graphics/Dots").particleEmitter;

		_time = 0.0f;
	}

	// Use this for initialization
	void Start()
	{
		_mask = Masks.Get("Collidable");

		_dir = transform.up;
		_length = _maxLength;

		RaycastHit hit;
		if(Physics.Raycast(transform.position, _dir, out hit, _length, _mask))
		{
			_length = hit.distance;
		}

		// A small random depth offset keeps overlapping beams from sitting at exactly the same z.
		_pos = transform.position;
		_pos.z += Random.Range(-0.03f, 0.03f);
		transform.position = _pos;

		_rot = transform.rotation;
		// The drawn length starts at zero and grows in Update toward the reach raycast there each
		// frame.
		_length = 0.0f;
		_targetLength = float.MaxValue;

		_audioObjectImpact = MM.Get._audioManager.PlaySound(_audioImpact, false, transform);
	}

	public void SetParent(Transform t, CollisionBehavior cb)
	{
		_parent = t;
		_parentCB = cb;
		_hasParent = true;
	}

	private AudioObject _audioObjectImpact;
	public AudioClip _audioImpact;
	public void OnDestroy()
	{
		AudioObject.Release(ref _audioObjectImpact);
	}

	// Update is called once per frame
	void Update()
	{
		if(PidTimer._isPaused)
			return;

		// If the parent given to SetParent is gone, or the parent's collision flags the beam to be
		// devoured, the beam skips straight to its fade-out phase.
		if(_hasParent && _parent == null && _time < _lifeLength ||
		   _hasParent && _parentCB != null && _parentCB._devourBeam && _time < _lifeLength)
		{
			_time = _lifeLength;
		}

		// Follows a moving platform by applying its position and rotation delta to the transform
		// and to the stored _pos and _rot.
		if(_attachablePlatform != null)
		{
			_deltaPos = _attachablePlatform.GetDeltaMovement(_pos);
			_pos = _pos + _deltaPos;

			_deltaRot = _attachablePlatform.GetDeltaRotation(_pos);
			transform.rotation = transform.rotation * _deltaRot;
			_rot = _rot * _deltaRot;

			transform.position = transform.position + _deltaPos;
		}

		float deltaTime = PidTimer._deltaTime;
		
		_dir = transform.up;

		_targetLength = _maxLength;

		RaycastHit hit;
		if(Physics.Raycast(transform.position, _dir, out hit, _targetLength, _mask))
		{
			_targetLength = hit.distance;
		}
		
		// Length changes by at most 120 units a second in either direction; at deltaTime 0.02 that
		// is 2.4 per frame.
		_length = Mathf.Clamp(_targetLength, _length - 120.0f * deltaTime, _length + 120.0f * deltaTime);

		_time += deltaTime;

		const float converge = 20.0f;
		const float converge2 = 40.0f;

		// Width ramps at 20 per second and reaches the clamp of 10 after 0.5 seconds.
		float finalWidth = _time * converge;

		if(_time > _lifeLength)
		{
			// After the lifetime, width falls from 6 to 0 over 0.15 seconds and the end ball
			// shrinks over 0.25 seconds.
			finalWidth = (_lifeLength + 0.15f - _time) * converge2;
			_ball.localScale = Vector3.one * Mathf.Lerp(1.0f, 0.0f, (_time - _lifeLength) / 0.25f);

			if(_collision)
			{
				Destroy(_collision.gameObject);
			}
		}
		else if (_time > _lifeLength * 0.75f && _fastParticles != null)
		{
			// In the last quarter of the lifetime the dot particles stop emitting.
			_fastParticles.emit = false;
		}

		finalWidth = Mathf.Clamp(finalWidth, 0, 10);
		// Two sine terms, with degree arguments converted to radians, add up to 14 percent flicker
		// to the width.
		finalWidth = finalWidth * ( 1.0f + 0.06f * Mathf.Sin(50000.0f * _time * Mathf.PI / 180.0f) + 0.08f * Mathf.Sin(5000.0f * _time * Mathf.PI / 180.0f));

		// Below a length of 3 the rays scale in proportion, so length 1.5 gives 1; from 3 up they
		// stay at 2.
		float raysWidthMultiplier = _length > 3.0f ? 2.0f : _length / 1.5f;

		_beamBaseCtrlTransform.localPosition = new Vector3(0, 0, Mathf.Max(_length, 3.0f) * 0.5f);

		_beamBaseTransform.localScale = new Vector3(finalWidth / 10.0f, finalWidth / 10.0f, raysWidthMultiplier);

		if(_collision)
		{
			// The collider is centred halfway along the beam and stretched to its length, so it
			// spans from origin to tip.
			_collision.transform.localPosition = new Vector3(0, _length * 0.5f, 0);
			_collision.transform.localScale = new Vector3(LaserWidth, _length, 3.0f);
		}

		_beamRaysMaterial.SetTextureOffset("_MainTex", new Vector2(0, -_time * 0.5f * 1.5f));
		_beamRaysTransform.localScale = new Vector3(finalWidth * 0.125f, finalWidth * 0.125f, 1);
		_beamRaysTransform.localRotation = Quaternion.Euler(new Vector3(270.0f, 0, _time * 30.0f));

		// Deletion comes once the ball has shrunk to zero.
		if(_time > _lifeLength + 0.25f)
		{
			Delete();
			return;
		}
	}

	/// <summary>
	/// Jumps to the end of the lifetime so the fade-out starts next frame; a beam already fading is
	/// left alone.
	/// </summary>
	public void Cancel()
	{
		if(_time <= _lifeLength)
		{
			_time = _lifeLength;
		}
	}

	public bool IsDisabled()
	{
		return _time >= _lifeLength;
	}

	public Vector3 GetSourceSpot()
	{
		return transform.position;
	}

	public void Delete()
	{
		DestroyObject(gameObject);
	}

	/// <summary>
	/// Returns how far a point carried by the beam moved this frame: the platform translation plus
	/// the rotation delta applied about the beam's position.
	/// </summary>
	public Vector3 GetMovement(Vector3 pos)
	{
		Vector3 fromCenter = pos - transform.position;
		Vector3 rotatedPosition = _deltaRot * fromCenter;
		Vector3 delta = _deltaPos + rotatedPosition - fromCenter;
		return delta;
	}
	
	public Vector3 GetTopPoint()
	{
		return _pos + _dir * _length;
	}

	public float GetWidth()
	{
		return _width * transform.localScale.x * 2.0f;
	}
	
	/// <summary>
	/// True once the drawn length is within delta of the raycast target.
	/// </summary>
	public bool IsExpanded(float delta)
	{
		return Mathf.Abs(_length - _targetLength) < delta;
	}

	#region ICollisionBehaviour implementation
	public CollisionBehavior.Type _type {
		get {
			return CollisionBehavior.Type.noType;
		}
	}

	/// <summary>
	/// Damages only IDamageable touchers whose collision accepts the damage category; _onlyPlayer
	/// limits this to players, and _ignorePlayer excludes them.
	/// </summary>
	public void OnTouch (ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if(icb is IDamageable && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
		{
			if(!_damage._onlyPlayer || icb is PlayerBase)
			{
				if(!_damage._ignorePlayer || !(icb is PlayerBase))
				{
					// The first contact normal goes with the damage when a physics collision is
					// present; otherwise the normal is zero.
					Vector3 normal = Vector3.zero;
					if(args._collision != null && args._collision.contacts.Length > 0)
					{
						normal = args._collision.contacts[0].normal;
					}

					(icb as IDamageable).TakeDamage(new Damage(_damage, normal));
				}
			}
		}
	}
	#endregion
}
