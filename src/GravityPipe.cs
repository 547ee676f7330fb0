/*
 * Turns a triggered pipe into timed spawns at one or more exit pipes. SpawnObjects starts one
 * SpawnDelay coroutine per exit. Each coroutine lights the converter, waits its configured delays,
 * then instantiates _spawnObject at its exit and hands the new beam that exit. An entrance pipe
 * (_eatsGrapes true) registers itself as _entrance on each exit in Start, so exits report the
 * entrance's PowerBeam. _pendingSpawns counts unfinished coroutines, and the last one to finish
 * switches spawning off. DespawnObjects and BeamRemoved cancel beams held at the exits, and Update
 * forgets a held object once it is back in the pool.
 */
using UnityEngine;
using System.Collections;

public class GravityPipe : FunnelBase, IInstanceReferencee
{
	[System.Serializable]
    public class Delay
    {
        /// <summary>
        /// Seconds the matching exit's coroutine waits before flipping the converter.
        /// </summary>
        public float _toConverter;
        /// <summary>
        /// Seconds waited after the converter flip before the object appears at the exit.
        /// </summary>
        public float _toExit;
    }

    /// <summary>
    /// An empty array is replaced by this pipe in Start, so a pipe with no exits spawns at itself.
    /// </summary>
    public GravityPipe[]            _exitPipes;
    /// <summary>
    /// Indexed in parallel with _exitPipes; an exit without a matching entry spawns with no
    /// waiting.
    /// </summary>
    public Delay[]                  _delays;
    public GameObject               _spawnObject;
    public GravityPipeConverter     _converter;

    public AudioClip _closeSound;
    public AudioClip _spawnSound;
    public AudioClip _flipSound;
    public AudioClip _beamLoopSound;
    public AudioClip _travelSound;

    [HideInInspector]
    public bool                     _spawnObjects;

    AudioObject                     _travelObject;
    [HideInInspector]
    public AudioObject                     _beamLoopObject;

    GameObject                      _heldObject;
    GameObject                      _graphics;
    GravityBeam                     _powerBeam;
    /// <summary>
    /// Raised by the exit count on each SpawnObjects call and lowered once per coroutine; the
    /// coroutine that brings it to zero or below dims the converter.
    /// </summary>
    int                             _pendingSpawns;

    [HideInInspector]
    public GravityPipe              _entrance;

    public GravityBeam PowerBeam
    {
        // A pipe with _eatsGrapes false forwards to the entrance that claimed it in Start, so all
        // exits share the entrance's beam.
        get { return _eatsGrapes ? _powerBeam : _entrance.PowerBeam; }
        set { _powerBeam = value; }
    }

    public GameObject HeldObject
    {
        get { return _heldObject; }
        set { _heldObject = null; }
    }

    public override void Start()
    {
        base.Start();
        // Pins the pipe to z = -0.5 whatever depth it was placed at.
        this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, -0.5f);
        _graphics = this.transform.Find("_Graphics").gameObject;
        if( _exitPipes.Length == 0 ) {
            _exitPipes = new GravityPipe[] { this };
        }
        if( _eatsGrapes ) {
            foreach( GravityPipe pipe in _exitPipes ) {
                // Only entrance pipes claim their exits, so an exit's _entrance stays unset until
                // its entrance's Start has run.
                pipe._entrance = this;
            }
        }
    }

    public override void Update()
    {
        base.Update();
        // IsFull is false only for _eatsGrapes pipes, so only entrances show their graphics.
        _graphics.SetActiveRecursively(! IsFull());
        // Once a spawned object is returned to the pool, the exit counts as empty again and
        // SpawnDelay may fill it.
        if( MM.Get._prefabPoolManager.IsInPool( _heldObject ) ) {
            _heldObject = null;
        }
    }

    //Beam was collected and thrown on ground
    public void BeamRemoved()
    {
        foreach( GravityPipe pipe in _exitPipes ) {
            if( pipe.HeldObject ) {
                GravityBeam beam = pipe.HeldObject.GetComponent<GravityBeam>();
                if( beam ) {
                    beam.Cancel();
                }
            }
        }
        _spawnObjects = false;
        _powerBeam = null;
    }

    public void DespawnObjects()
    {
        _spawnObjects = false;
        // Stopping the coroutines abandons their pending decrements, so the counter is zeroed to
        // match.
        StopAllCoroutines();
        _pendingSpawns = 0;
        AudioObject.Release( ref _travelObject );
        for( int i = 0; i < _exitPipes.Length; i++ ) {
            AudioObject.Release( ref _exitPipes[i]._beamLoopObject );
            if( _converter ) {
                _converter.SetLit( false );
            }
            if( _exitPipes[i]._heldObject ) {
                GravityBeam beam = _exitPipes[i]._heldObject.GetComponent<GravityBeam>();
                // Only beams still enabled are cancelled, and only those play the close sound at
                // their exit.
                if( beam && ! beam.IsDisabled() ) {
                    beam.Cancel();
                    MM.Get._audioManager.PlaySound( _closeSound, false, _exitPipes[i].transform.position );
                }
            }
        }
    }

    public void SpawnObjects()
    {
        //Remove power beam
        if( _eatsGrapes && _powerBeam ) {
            // The beam is detached from the pipe before it is cancelled.
            _powerBeam.GravityPipe = null;
            _powerBeam.Cancel();
        }

        _spawnObjects = true;
        // Added rather than assigned, so a second trigger while spawns are pending raises the
        // count the coroutines must work down.
        _pendingSpawns += _exitPipes.Length;
        _travelObject = MM.Get._audioManager.PlaySound( _travelSound, false, this.transform.position );

        for( int i = 0; i < _exitPipes.Length; i++ ) {
            StartCoroutine( SpawnDelay( i, ! _powerBeam ) );
        }
    }

    IEnumerator SpawnDelay( int i, bool spawnBeams )
    {
        //Delay until start by converter
        if( i < _delays.Length ) {
            yield return new WaitForSeconds( _delays[i]._toConverter );
        }

        //Flip converter + play flip sound
        if( _converter ) {
            // SetLit plays its activation sound only on an off-to-on change, so this skips the
            // call when the converter is already lit.
            if( ! _converter.Lit ) {
                _converter.SetLit( true );
            }
            MM.Get._audioManager.PlaySound( _flipSound, false, _converter.transform.position );
        }

        //Delay until beam spawning
        if( i < _delays.Length ) {
            yield return new WaitForSeconds( _delays[i]._toExit );
        }

        // The first coroutine to get here stops the shared travel sound for all exits.
        AudioObject.Release( ref _travelObject );
        // Decremented before the spawn check, so the last coroutine sees zero and can dim the
        // converter below.
        _pendingSpawns--;

        // An exit that still holds an object, or spawning that was switched off meanwhile, gets no
        // new object.
        if( _spawnObjects && ! _exitPipes[i]._heldObject ) {
            //Spawn
            if( _spawnSound ) {
                MM.Get._audioManager.PlaySound( _spawnSound, false, _exitPipes[i].transform.position );
            } else {
                Debug.LogError( "GravityPipe is missing Spawn Sound." );
            }
            _exitPipes[i]._spawnObjects = true;
            _exitPipes[i]._heldObject = (GameObject)Instantiate( _exitPipes[i]._spawnObject,
                _exitPipes[i].GetCenter(), _exitPipes[i].transform.rotation );
            // Points the object's up axis along the exit's forward axis flattened onto the XY
            // plane, then zeroes the Y Euler angle. For example, forward (1,0,0) gives up (1,0,0).
            _exitPipes[i]._heldObject.transform.up = new Vector3( _exitPipes[i].transform.forward.x,
                _exitPipes[i].transform.forward.y, 0.0f ).normalized;
            Vector3 euler = _exitPipes[i]._heldObject.transform.eulerAngles;
            euler.y = 0.0f;
            _exitPipes[i]._heldObject.transform.eulerAngles = euler;
            _exitPipes[i]._heldObject.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
            GravityBeam gb = _exitPipes[i]._heldObject.GetComponent<GravityBeam>();
            if( gb ) {
                // The beam loop sound starts only when this exit has none playing yet.
                if( ! _exitPipes[i]._beamLoopObject ) {
                    _exitPipes[i]._beamLoopObject = MM.Get._audioManager.PlaySound( _beamLoopSound, false, _exitPipes[i].transform.position );
                }
                gb._playSounds = false;
                // Stamps the throw time from PidTimer, sets owner -1, and links the beam back to
                // its exit pipe.
                gb._throwTime = PidTimer._time;
                gb._ownerID = -1;
                gb.GravityPipe = _exitPipes[i];
            }
            else {
                BurstBeam bb = _exitPipes[i]._heldObject.GetComponent<BurstBeam>();
                if( bb ) {
                    bb.GravityPipe = _exitPipes[i];
                }
            }

            // Only the last coroutine to reach its spawn step stops spawning and dims the converter,
            // so every exit is served first.
            if( _pendingSpawns <= 0 ) {
                _spawnObjects = false;
                if( _converter ) {
                    _converter.SetLit( false );
                }
            }
        }
        else if( _converter && _converter.Lit && _pendingSpawns <= 0 ) {
            _converter.SetLit( false );
        }
    }

    public override bool IsFull()
    {
        if( _eatsGrapes ) {
            return false;
        }
        else {
            return true;
        }
    }

    public void OnDrawGizmos()
    {
        if( EditorInterface.Get._layerGameplay ) {
        }
    }

    public void ResolveReferences()
    {
        // Swaps serialized references for resolved instances; the converter is only resolved when
        // one is assigned.
        _exitPipes = ActivationControl.ResolveReferences<GravityPipe>( _exitPipes );
        if( _converter ) {
            _converter = ActivationControl.ResolveReference<GravityPipeConverter>( _converter );
        }
    }
}
