/*
 * Plays a timed effect sequence after a player touch. Awake blackens every light ball, stops
 * emitters and deactivates objects. Start registers with the CollisionBehavior on the child named
 * "_Collision", and OnTouch arms the sequence. Update then advances the timer by
 * PidTimer._deltaTime while not paused, starting particles, fading light balls, activating objects
 * and playing clips at their delays. Once nothing is pending, the effect either re-arms or, with
 * _triggerOnce, stops updating for good.
 */
using System;
using UnityEngine;

public class TriggerEffect : PidBehaviour, ICollisionBehaviour
{


#region Structures
    [Serializable]
    public class PidLightBall
    {
        public LightBall    _lightBall;

        /// <summary>
        /// Holds the configured colour, captured in Awake before the ball is set to black.
        /// </summary>
        [HideInInspector]
        public Color        _color;
        public float        _fadeIn        = 1.0f;
        public float        _staticTime    = 1.0f;
        public float        _fadeOut       = 1.0f;
    }

    [Serializable]
    public class PidParticles
    {
        public ParticleEmitter  _emitter;
        public bool             _oneShot;
        public float            _emitTime = 1.0f;
    }
    
    [Serializable]
    public class ActivationObjects
    {
        public GameObject   _object;
        public float        _delay    = 1.0f;
    }

    [Serializable]
    public class ActivationClips 
    {
        public AudioClip    _clip;
        /// <summary>
        /// Set once the clip has played; nothing here clears it, so each clip plays at most once,
        /// even when the effect re-arms.
        /// </summary>
        public bool         _triggered;
        public float        _delay    = 1.0f;
    }
#endregion

    public bool                 _triggerOnce        = false;
    public PidLightBall[]       _lightBalls         = null;

    public PidParticles[]       _particleEffects    = null;
    public ActivationObjects[]  _objects            = null;
    public ActivationClips[]    _clips              = null;

    /// <summary>
    /// _triggered marks a running sequence; _dead makes Update return at once after a _triggerOnce
    /// sequence finishes.
    /// </summary>
    bool                        _triggered          = false;
    bool                        _dead               = false;
    /// <summary>
    /// Seconds since the last trigger; OnTouch resets it to zero.
    /// </summary>
    float                       _timer              = 0.0f;
    
    public void Awake()
    {
        // Every array is iterated without a null check, so each must be assigned, even if empty.
        foreach (PidLightBall _plb in _lightBalls)
        {
            _plb._color                 = _plb._lightBall._color;
            _plb._lightBall._color      = Color.black;
        }

        foreach (PidParticles _p in _particleEffects)
        {
            _p._emitter.emit = false;
        }
        
        foreach (ActivationObjects _ao in _objects)
        {
            _ao._object.active = false;
        }
    }
    
    public override void Start()
    {
        CollisionBehavior _collision    = transform.Find("_Collision").GetComponent<CollisionBehavior>();
        _collision.RegisterListner(this);
    }
    
    public override void Update()
    {
        if (PidTimer._isPaused == true || _dead == true)
            return;

        if (_triggered == true)
        {
            // The timer is still zero only on the first triggered frame, before the increment
            // below, so one-shot emitters burst once and continuous ones start here.
            if (_timer == 0.0f)
            {
                foreach (PidParticles _p in _particleEffects)
                {
                    if (_p._oneShot)
                    {
                        _p._emitter.Emit();
                    }
                    else
                    {
                        _p._emitter.emit = true;
                    }
                }
            }

            _timer += PidTimer._deltaTime;

            // Starts true and is cleared by any element still in progress this frame; one-shot
            // emitters never hold it back.
            bool    _allFaded = true;
            foreach (PidParticles _p in _particleEffects)
            {
                if (_p._oneShot == false && _timer > _p._emitTime)
                {
                    _p._emitter.emit = false;
                }
                else if (_p._oneShot == false)
                {
                    _allFaded = false;
                }
            }
            
            foreach (PidLightBall _plb in _lightBalls)
            {
                Color _currentColor = _plb._color;
                // Example with fadeIn 1, staticTime 1, fadeOut 1: at 0.5 s the colour is half way
                // up from black, it holds from 1 to 2 s, at 2.5 s it is half way down, and after 3
                // s it is black and counts as faded.
                if (_timer <= _plb._fadeIn)
                {
                    _currentColor = Color.Lerp(Color.black, _currentColor, _timer / _plb._fadeIn);
                    _allFaded = false;
                }
                else if (_timer > _plb._fadeIn + _plb._staticTime)
                {
                    _currentColor = Color.Lerp(_currentColor, Color.black, (_timer - _plb._fadeIn - _plb._staticTime) / _plb._fadeOut);
                    if (_timer < _plb._fadeIn + _plb._staticTime + _plb._fadeOut)
                    {
                        _allFaded = false;
                    }
                }
                else
                {
                    _allFaded = false;
                }
               
                _plb._lightBall._color = _currentColor;
            }
            
            foreach (ActivationObjects _ao in _objects)
            {
                // Activated objects are never deactivated here, so they stay on after the sequence
                // ends or re-arms.
                if (_timer > _ao._delay)
                {
                    _ao._object.active = true;
                }
                else
                {
                    _allFaded = false;
                }
            }
            
            foreach (ActivationClips _ac in _clips)
            {
                if (_ac._triggered == false && _timer > _ac._delay)
                {
                    MM.Get._audioManager.PlaySound(_ac._clip, 
                                                   false, 
                                                   transform.position);
                    _ac._triggered = true;
                }
                else if (_ac._triggered == false)
                {
                    _allFaded = false;
                }
            }

            // Re-arming clears _triggered so the next player touch restarts from zero.
            if (_allFaded == true)
            {
                if (_triggerOnce == false)
                {
                    _triggered = false;
                }
                else
                {
                    _dead = true;
                }
            }
        }
    }
    
    #region ICollisionBehaviour Members

    public CollisionBehavior.Type _type
    {
        get { return CollisionBehavior.Type.noType; }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Only a player touch starts the sequence, and touches during a running sequence are
        // ignored, so the timer is not restarted mid-effect.
        if (_triggered == false && icb._type == CollisionBehavior.Type.player)
        {
            _triggered = true;
            _timer = 0.0f;
        }
    }

    #endregion
    

}
