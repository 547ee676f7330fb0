/*
 * Controls a hovering rocket used to travel between stages. Two registered triggers stage its
 * arrival. The first enables the camera modifiers and shows the ship frozen at the start of
 * Rocket_Entre. The second runs WaitForLanding, which plays the approach, marks the ship ready and
 * opens the hatch. Once ready, Update bobs the ship and lets the base class offer interaction.
 * Interact runs Activate, which closes the hatch and transitions stage through a named DoorVolume.
 * With _reverse set, Start skips the approach and opens the hatch at once.
 */
using UnityEngine;
using System.Collections;

public class CutsceneFortress : InteractableObject, ICollisionBehaviour, IInstanceReferencee
{
    public Transform _ship;
    public Animation _animation;
    public CollisionBehavior _firstTrigger, _secondTrigger;
    public CameraModifier[] _mods;
    public CameraModifier _shake;
    public bool _reverse;
    public AudioClip _approachSound;
    public AudioClip _liftStart, _liftLoop, _liftStop;
    
    private AudioObject _approachObject;
    
    /// <summary>
    /// _ready gates the bobbing and interaction in Update; _activated stops the base update once
    /// travel has begun.
    /// </summary>
    private bool _firstActivated = false, _secondActivated = false, _ready = false, _activated = false;
    private PlayerBase _interactingPlayer;
    private Vector3 _originalPos;
    
    #region PidBehaviour overrides and SetInteract
    
     public override void Start()
     {
         base.Start();
         if (_firstTrigger)
         {
            _firstTrigger.RegisterListner(this);
         }
         if (_secondTrigger)
         {
            _secondTrigger.RegisterListner(this);
         }
         
         // The bobbing in Update offsets from this starting position, so the ship drifts around it
         // rather than accumulating movement.
         _originalPos = _ship.position;
         
         _animation["Rocket_Entre"].wrapMode = WrapMode.Once;
         _animation["rocketHatchOutside"].wrapMode = WrapMode.Once;
         
         if (!_reverse)
         {
             // In forward mode the animated ship is hidden until the first trigger reveals it.
             // This object and both triggers are reactivated afterwards, since they may lie under
             // the hidden hierarchy.
             _animation.gameObject.SetActiveRecursively(false);
             gameObject.active = true;
             _firstTrigger.gameObject.active = true;
             _secondTrigger.gameObject.active = true;
         }
         else
         {
             StartCoroutine(Open());
             _ready = true;
         }
         // Camera modifiers stay off until the first trigger.
         SetModActive(false);
     }
     
     private void SetModActive(bool a)
     {
        foreach(CameraModifier mod in _mods)
        {
            mod._trigger.enabled = a;
        }
     }
     
     public override void OnDestroy()
     {
         base.OnDestroy();
         AudioObject.Release(ref _approachObject);  
     }
     
     private IEnumerator Open()
     {
        _animation.Play("rocketHatchOutside");
        foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers())
        {
            pb.GetInput().SetAllInputDisabled(true);
        }
        MM.Get._audioManager.PlaySound(_liftStart, false, transform);
        AudioObject loop = MM.Get._audioManager.PlaySound(_liftLoop, false, transform);
        // Input returns 2 seconds before the hatch clip ends, and the loop sound stops after a
        // further length − 3. For example, a 6-second clip gives input back at 4 seconds and the
        // lift stop at 7 seconds.
        yield return new WaitForSeconds(_animation["rocketHatchOutside"].length - 2);  
        foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers())
        {
            pb.GetInput().SetAllInputDisabled(false);
        }
        yield return new WaitForSeconds(_animation["rocketHatchOutside"].length - 3);
        AudioObject.Release(ref loop);
        MM.Get._audioManager.PlaySound(_liftStop, false, transform);
     }
    
    private IEnumerator WaitForLanding()
    {
        _shake.Trigger();
        // Unfreezes the Rocket_Entre pose frozen at speed 0 by the first trigger.
        _animation["Rocket_Entre"].speed = 1f;
        _approachObject = MM.Get._audioManager.PlaySound(_approachSound, false, transform);
        yield return new WaitForSeconds(_animation["Rocket_Entre"].length);
        _ready = true;
        _animation.Play("rocketHatchOutside");
        MM.Get._audioManager.PlaySound(_liftStart, false, transform);
        AudioObject loop = MM.Get._audioManager.PlaySound(_liftLoop, false, transform);
        yield return new WaitForSeconds(_animation["rocketHatchOutside"].length -1);
        AudioObject.Release(ref loop);
        MM.Get._audioManager.PlaySound(_liftStop, false, transform);              
    }

    #endregion

    private IEnumerator Activate()
    {
        _activated = true;
        _guiObject.Hide();
        // Waits for ground contact before taking control from the player.
        while (!_interactingPlayer.IsOnGround())
        {
            yield return 0;
        }
        _interactingPlayer._speed = Vector3.zero;
        _interactingPlayer.ControlClearQueue();
        _interactingPlayer.ControlStart(null);
        _animation.Play("rocketHatchOutside");
        // Negative speed from a normalizedTime near 1 plays the hatch clip backwards from its end,
        // closing it.
        _animation["rocketHatchOutside"].speed = -1f;
        _animation["rocketHatchOutside"].normalizedTime = 0.999f;
        MM.Get._audioManager.PlaySound(_liftStart, false, transform);
        AudioObject loop = MM.Get._audioManager.PlaySound(_liftLoop, false, transform);
        yield return new WaitForSeconds(_animation["rocketHatchOutside"].length - 1f);
        AudioObject.Release(ref loop);
        MM.Get._audioManager.PlaySound(_liftStop, false, transform);
        // Forward mode leaves through the DoorVolume named DoorEnd, and reverse mode through
        // DoorStart.
        if (!_reverse)
        {
            DoorVolume dVolume = GameObject.Find("DoorEnd").GetComponent<DoorVolume>();
            MM.Get._gameManager.TransitionStage(dVolume._loadLevelName, dVolume._loadLevelEntryPointName);
        }
        else
        {
            DoorVolume dVolume = GameObject.Find("DoorStart").GetComponent<DoorVolume>();
            MM.Get._gameManager.TransitionStage(dVolume._loadLevelName, dVolume._loadLevelEntryPointName);
        }
    }

    public override bool Interact (PlayerBase p)
    {
        _interactingPlayer = p;
        StartCoroutine(Activate());    
        return true;
    }

    private float _sinTime = 0;
    
    public override void Update()
    {
        if (PidTimer._isPaused || !_ready)
            return;
        _sinTime += PidTimer._deltaTime;
        // A Lissajous-style bob: x swings ±0.75 with a period of about 12.6 seconds, and y swings
        // ±0.6 with a period of about 18 seconds.
        _ship.position = _originalPos + new Vector3(Mathf.Sin(_sinTime * 0.5f) * 0.75f, Mathf.Sin(_sinTime * 0.35f) * 0.6f);
        // Keeps the interaction bounds on this object's transform plus offset, not on the moving
        // ship.
        _aabb._position = transform.position + _positionOffset;
        // Base interaction handling is skipped during travel and while the hatch animates.
        if(_activated || _animation.IsPlaying("rocketHatchOutside")) return;
        base.Update();
    }

    #region ICollisionBehaviour implementation

    public CollisionBehavior.Type _type
    {
        get
        {
            return CollisionBehavior.Type.noType;
        }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Only a player entering a trigger counts; stay and exit events are ignored.
        if (!(icb._type == CollisionBehavior.Type.player) || args._collisionType != CollisionBehavior.CollisionType.enter)
            return;
        // The triggers are told apart by their _id. "second" is ignored until "first" has fired,
        // and each fires once.
        if (args._myCollisionBehavior._id == "first" && !_firstActivated)
        {
            SetModActive(true);
            _animation.gameObject.SetActiveRecursively(true);
            _firstActivated = true;
            if (!_reverse)
            {
                _animation.Play("Rocket_Entre");
                // Playing at speed 0 shows the first frame until WaitForLanding restores speed 1.
                _animation["Rocket_Entre"].speed = 0f;
            }
        }
        else if(args._myCollisionBehavior._id == "second" && _firstActivated && !_secondActivated)
        {
            _secondActivated = true;
            StartCoroutine(WaitForLanding()); 
        }
    }

    #endregion

    #region IInstanceReferencee implementation

    public void ResolveReferences()
    {
        // Only _mods and _shake are resolved; the triggers and ship keep their assigned
        // references.
        _mods = ActivationControl.ResolveReferences(_mods);
        _shake = ActivationControl.ResolveReference(_shake);
    }

    #endregion
}
