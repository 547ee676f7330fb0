/*
 * Moves a group of planets that share a static list: each drifts toward random targets around the
 * group's mean start position, is drawn slightly toward the others, pushes apart and bounces on
 * overlap, and slides along level geometry through sphere casts. Update computes and applies the
 * next position from _position, and LateUpdate commits it, so _position keeps the previous value
 * during all Updates. A player pressing against a planet gives it a push that decays over time.
 * Planets join the list in Awake and leave it in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RougePlanet : DynamicPlatform
{
	public static List<RougePlanet> _planets;
	public AudioClip _audioCollide;

	public Vector3 _turnSpeed = new Vector3(0, 0, 20);
	private Transform _graphics;
	
	private float _scale;
	
	private Vector3 _velocity;
	private Vector3 _newDeltaPosition;
	private Vector3 _target;
	private Vector3 _startPosition;
	
	private Vector3 _push;
	
	float _audioTimestamp;
	
	public override void Awake()
	{
		base.Awake();
		
		if (_planets == null) {
			_planets = new List<RougePlanet>();
		}
		_planets.Add(this);
	}
	
	public override void Start()
	{
		base.Start ();
		
		_graphics = transform.FindChild("_Graphics");
		
		CollisionBehavior cb = transform.FindChild("_Collision").GetComponent<CollisionBehavior>();
		cb.RegisterListner(this);
		cb._categoryFlag = CollisionBehavior.Category.damage | CollisionBehavior.Category.attach;
		
		
		// Ignore collisions between the planets
		Collider myCol = transform.FindChild("_Collision").GetComponent<Collider>();
		foreach(RougePlanet planet in _planets) {
			if (planet != this) {
				Collider otherCol = planet.transform.FindChild("_Collision").GetComponent<Collider>();
				Physics.IgnoreCollision(myCol, otherCol);
			}
		}
		
		// The centre is the mean of the positions at the moment this Start runs.
		_startPosition = Vector3.zero;
		foreach(RougePlanet planet in _planets) {
			_startPosition += planet.transform.position;
		}
		
		_startPosition /= _planets.Count;
		
		// Planet movement
		_velocity = Vector3.zero;
		_position = _newPosition = transform.position;
		_scale = transform.localScale.x;
		_target = GetRandomTarget(true);
		

		_push = Vector3.zero;
		
		_audioTimestamp = float.MinValue;
	}
	
	Vector3 GetRandomTarget(bool firstTarget)
	{
		// The first target lies in any direction; later ones point back across the centre from the
		// current target, within ±120°.
		float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
		if (!firstTarget) {
			angle = Mathf.Atan2(_target.y - _startPosition.y, _target.x - _startPosition.x);
			angle += Mathf.PI + UnityEngine.Random.Range(-1f, 1f) * Mathf.Deg2Rad * 120;
		}
		
		// Pow with exponent 1 keeps the distance uniform over 0..15; y is scaled by 0.8, so
		// targets fall in a 15 by 12 ellipse.
		float length = Mathf.Pow(UnityEngine.Random.Range(0f, 1f), 1) * 15;
		
		Vector3 target = _startPosition;
		target.x += Mathf.Cos(angle) * length * 1.0f;
		target.y += Mathf.Sin(angle) * length * 0.8f; 
		target.z = 0;
		
		return target;
	}

	Vector3 GetNextPosition()
	{
		float dt = PidTimer._deltaTime; 
		
		Vector3 temp = Vector3.zero;
		foreach(RougePlanet planet in _planets) {
			if (planet != this) {
				
				Vector3 diff = planet._position - _position;
				
				// The pull is 0 when touching and reaches 0.2 at a gap of 10 or more.
				temp += diff.normalized * Mathf.Clamp01((diff.magnitude - _scale - planet._scale) / 10) * 0.2f;
				
				if (diff.magnitude < _scale + planet._scale) {
					float overlap = _scale + planet._scale - diff.magnitude;
					
					// q is the share of the overlap moved by the other planet, blended 60% toward
					// 0.5; radii 1 and 3 give 0.25+0.15 = 0.4, so this smaller planet moves 60%.
					float q = _scale / (_scale + planet._scale);
					q += (0.5f - q) * 0.6f;
					
					// Both timestamps are set so the pair plays one sound, at most every 0.2 s.
					if (PidTimer._time - _audioTimestamp > 0.2f) {
						AudioObject ao = MM.Get._audioManager.PlaySound(_audioCollide, false, _newPosition);
						ao._source.pitch = Mathf.Clamp(1f - ((_scale + planet._scale) * 0.5f - 1) * 0.4f, 0.75f, 1.0f);
						_audioTimestamp = PidTimer._time;
						planet._audioTimestamp = PidTimer._time;
					}
					
					_position -= diff.normalized * overlap * (1 - q);
					planet._position += diff.normalized * overlap * q;
					
					_velocity = Vector3.Reflect(_velocity, -diff.normalized) * 0.9f;
					planet._velocity = Vector3.Reflect(planet._velocity, diff.normalized) * 0.9f;
					
					// After a hit the speed is raised to at least 15 so the planets separate; a
					// zero velocity stays zero.
					if (_velocity.sqrMagnitude < 15 * 15) {
						_velocity = _velocity.normalized * 15;
					}
					
					
					if (planet._velocity.sqrMagnitude < 15 * 15) {
						planet._velocity = planet._velocity.normalized * 15;
					}
					
					_target = GetRandomTarget(UnityEngine.Random.value > 0.5f);
				}
			}
		}
		
		
		if ((_target - _position).magnitude < 1.0f) {
			_target = GetRandomTarget(false);
		}
		
		temp += (_target - _position).normalized * 1.0f;
		
		if(EditorInterface.Get._layerAI) Debug.DrawRay(_position, temp * 1, Color.green);
		
		_velocity += temp * dt * 0.7f;
		
		// Clamp(0, v-d, v+d) moves each component toward zero by at most 0.2 per second, acting as
		// friction.
		_velocity.x = Mathf.Clamp(0, _velocity.x - dt * 0.2f, _velocity.x + dt * 0.2f);
		_velocity.y = Mathf.Clamp(0, _velocity.y - dt * 0.2f, _velocity.y + dt * 0.2f);
		_velocity.z = Mathf.Clamp(0, _velocity.z - dt * 0.2f, _velocity.z + dt * 0.2f);
		
		// The 1.6 cap comes before the push is added, so a push can exceed it.
		if (_velocity.sqrMagnitude > 1.6f * 1.6f) {
			_velocity = _velocity.normalized * 1.6f;
		}

		_velocity += _push * dt;
		// Each push component decays toward zero by 190 per second.
		_push.x = Mathf.Clamp(0, _push.x - dt * 190f, _push.x + dt * 190f);
		_push.y = Mathf.Clamp(0, _push.y - dt * 190f, _push.y + dt * 190f);
		_push.z = Mathf.Clamp(0, _push.z - dt * 190f, _push.z + dt * 190f);

		return Move(_position);
	}


	public Vector3 Move(Vector3 position)
	{
		const float epsilon = 1.0E-04f;

		float dt = PidTimer._deltaTime;

		int mask = Masks.Get("Collidable");

		int depth = 0;
		// Travels velocity*dt, stopping epsilon short of each hit, strips the velocity along the
		// hit normal flattened to xy, and continues with the remaining distance, for at most four
		// casts.
		float distanceLeft = _velocity.magnitude * dt;
		while (distanceLeft > epsilon)
		{
			RaycastHit hit;
			if ( Physics.SphereCast(position, _scale, _velocity.normalized, out hit, distanceLeft, mask) )
			{
				position += _velocity.normalized * Mathf.Max(0f, hit.distance - epsilon);
				// The remaining distance drops by the part travelled: 2 left with a hit at 0.5
				// leaves 1.5.
				distanceLeft *= 1f - hit.distance / distanceLeft;
				
				Vector3 normalVector = hit.normal;
				normalVector.z = 0;
				normalVector.Normalize();
				_velocity -= Vector3.Project(_velocity, normalVector);
			} else {
				position += _velocity.normalized * distanceLeft;
				break;
			}

			if (++depth > 3)
				break;
		}

		return position;
	}


	public override void Update()
	{
		base.Update();
		
		Vector3 oldPosition = _position;
		
		transform.position = _newPosition = GetNextPosition();
		// Exposes this frame's movement, measured from the committed position.
		_deltaPosition = _newPosition - oldPosition;

		_graphics.Rotate(_turnSpeed * PidTimer._deltaTime);
	}
	
	public override void LateUpdate()
	{
		base.LateUpdate();
		_position = _newPosition;
	}
	
	
	public virtual void Destroy()
	{
		Destroy(gameObject);
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy ();
		_planets.Remove(this);
	}
	
	public override void OnTouch (ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		base.OnTouch (icb, args);
		
		if(icb._type == CollisionBehavior.Type.player && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pressure))
		{
			PlayerBase player = icb as PlayerBase;
			
			if (args._collision != null && player != null && player._currentBeam == null) {
				// The push points away from the contact; on stay it scales from 0.5 to 1 as player
				// speed rises to 7, so at scale 2 a still player gives 42.5, and on exit it is the
				// full 170/_scale.
				Vector3 diff = args._collision.contacts[0].point - _position;
				
				diff.z = 0;
				diff.Normalize();
				
				if (args._collisionType == CollisionBehavior.CollisionType.stay)
				{
					float q = Mathf.Clamp01(player._speed.magnitude / 7f) * 0.5f + 0.5f;
					_push = -diff * (1/_scale) * 170 * q;
				}
				if (args._collisionType == CollisionBehavior.CollisionType.exit) {
					_push = -diff * (1/_scale) * 170;
				}
			}
		}
	}
}
