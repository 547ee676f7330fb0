/*
 * Moves a floating lantern that follows the gravity beam it overlaps, bounces off walls, bobs
 * gently and flickers its light. ResolveReferences builds the AABB, light and collision objects
 * that Update uses, so it has to run first. It also disables the lantern when the game difficulty
 * does not match _difficulty. CheckBeams keeps the overlapping beams in the order they started to
 * overlap, and picks the highest-priority one as _currentBeam.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lantern : EntityBase, IInstanceReferencee
{
    public GameManager.Difficulty _difficulty;

    GameObject _graphics;
    Light _light;

    Vector3 _spawnPos = Vector3.zero;

    [HideInInspector]
    public BVAABB  _aabb;
    CollisionAABB _collisionAABB;
    Vector3 _velocity;
    float _time;
    bool _inCheckPoint;
    
    [HideInInspector]
    public Vector3 _beamDir;
    [HideInInspector]
    public GravityBeam _currentBeam;
    [HideInInspector]
    public BurstBeam _currentBurstBeam;
    
	List<GravityBeam> _beamsCurrent = new List<GravityBeam>();
	List<GravityBeam> _beamsSorted = new List<GravityBeam>();
    
	/// <summary>
	/// Marks a stored position, so the next ResolveReferences moves the lantern back there.
	/// </summary>
	public void SetSpawnPos(Vector3 pos) {
        _inCheckPoint = true;
        _spawnPos = pos;
    }
    public override void Start()
    {
        base.Start();
        SetSpawnPos( transform.position );
    }
    
    public override void Update ()
    {
        if( PidTimer._isPaused ) {
            return;
        }
        float dt = PidTimer._deltaTime;
        _time += dt;

        CheckBeams( _aabb );

        //Collision
        if (_collisionAABB.GetVerticalCollision() > 0) {
            // A collision in either direction on an axis reverses the velocity on that axis.
            _velocity.y = -_velocity.y;
        }
        if (_collisionAABB.GetVerticalCollision() < 0) {
            _velocity.y = -_velocity.y;
        }
        if (_collisionAABB.GetHorizontalCollision() > 0) {
            _velocity.x = -_velocity.x;
        }
        if (_collisionAABB.GetHorizontalCollision() < 0) {
            _velocity.x = -_velocity.x;
        }

        //Move
        if( _currentBeam != null ) {
            Vector3 speed = Vector3.zero;
            speed += _currentBeam.GetBeamSpeed(_aabb._position, 3.0f, 2.0f);
            
            // Steers toward the beam speed, changing each component by at most 50·dt per frame; at
            // dt 0.02 that is 1 unit/s.
            _velocity.x = Mathf.Clamp(speed.x, _velocity.x-dt*50.0f, _velocity.x+dt*50.0f);
			_velocity.y = Mathf.Clamp(speed.y, _velocity.y-dt*50.0f, _velocity.y+dt*50.0f);
        }
        //low friction
        else {
            // With no beam, speed decays by 1.5 per second per axis and is capped at 70.
            _velocity.x = Mathf.MoveTowards(_velocity.x, 0.0f, dt*1.5f);
            _velocity.y = Mathf.MoveTowards(_velocity.y, 0.0f, dt*1.5f);

            if (_velocity.magnitude > 70) {
                _velocity = _velocity.normalized * 70;
            }
        }
        _aabb._position += _velocity*dt;
        
        //Herum baumeln
        _aabb._position += Vector3.up * Mathf.Sin(_time * 1.5f) * 0.005f;
        _aabb._position += Vector3.right * Mathf.Sin(_time * 0.75f) * 0.004f;
        
        
        //Collision
        _collisionAABB.SetStartupValues();
        // World collision adjusts the AABB before the transform copies its position.
        _collisionAABB.WorldCollision();
        transform.position = _aabb._position;
        
        //Light
        _light.range += Mathf.Sin(_time * 1.0f) * 0.0125f;
        _light.transform.localScale += Vector3.one * Mathf.Sin(_time * 1.0f) * 0.0125f;
        _light.intensity += Mathf.Sin(_time * 2.0f) * 0.0125f;
        
        if (EditorInterface.Get._layerCollision){
            _aabb.RenderWireframe(Color.red);
        }
	}
	public void CheckBeams(BoundingVolume boundingVolume) {
		
        _beamsCurrent.Clear();
        foreach(GravityBeam beam in GravityBeam._ALL_BEAMS) {
			if(beam.IsInBeam(boundingVolume)) {
				_beamsCurrent.Add(beam); 
			}
		}
        // Newly overlapping beams are appended and departed ones removed, so the list keeps the
        // order in which beams started to overlap.
        foreach(var beam in _beamsCurrent) {
			if(!_beamsSorted.Contains( beam )) {
				_beamsSorted.Add(beam);
			}
		}
		for(int i=_beamsSorted.Count-1; i>=0; i--) {
			if(!_beamsCurrent.Contains(_beamsSorted[i])) {
				_beamsSorted.RemoveAt(i);
			}
		}
		_currentBeam = null;
        _beamDir = Vector3.zero;
		int maxPriority = -1;
		foreach(GravityBeam beam in _beamsSorted) {
			// A tie does not skip, so among equal top priorities the most recently entered beam
			// wins; priorities [1,2,2] pick the third.
			if(beam._typePriority < maxPriority) {
                continue;
            }
            _currentBeam = beam;
			_beamDir = beam._dir;
            maxPriority = beam._typePriority;
        }



        _currentBurstBeam = null;
        // When several burst beams overlap, the last one in the list wins.
        foreach( BurstBeam beam in BurstBeam._ALL_BEAMS ) {
            if( beam.IsInBeam( boundingVolume ) ) {
                _currentBurstBeam = beam;
            }
        }
    }

    public void ResolveReferences()
    {
        // On a difficulty mismatch the object is deactivated and the setup below is skipped.
        if( MM.Get._gameManager.CurrentDifficulty != _difficulty ) {
            gameObject.SetActiveRecursively( false );
            return;
        }
        gameObject.SetActiveRecursively( true );
        if( _inCheckPoint ) {
            transform.position = _spawnPos;
        }
        // Each part is created only once, so repeated calls keep the existing objects and only
        // reposition the AABB.
        if( _aabb == null ) {
            _aabb                   = new BVAABB();
        }
        _aabb._position = this.transform.position;
        if( _light == null ) {
            _light                  = transform.Find("_Light").light;
        }
        if( _collisionAABB == null ) {
            int mask                = Masks.Get( "Collidable" );
            _collisionAABB          = new CollisionAABB( gameObject, _aabb );
            // A 1 by 1 box centred on the lantern.
            _collisionAABB.SetBounds( new Vector3(-0.5f, -0.5f, 0.0f), new Vector3(0.5f, 0.5f, 0.0f) );
            _collisionAABB._mask    = mask;
        }
    }
}
