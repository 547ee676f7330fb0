/*
 * Runs a boss character as a per-frame state machine. Start sets up its animation states, makes
 * its own colliders ignore one another and hides it. Begin then shows it and calls
 * OnMovableObjectBroke to start the first fly-in toward a given position. Update moves it between
 * fly-in, sweeping or attacking, background idling, hurt and enemy-spawning states, and calls the
 * director for camera shakes, music and respawns. Funnel hits arrive through OnFunnelTriggered,
 * which sends the boss into its hurt sequence or, once every funnel is full, into the explode
 * animation, after which Update deactivates the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Butler : EntityBase, IInstanceReferencee 
{
	/// <summary>
	/// States that select Update's branch; NONE is set when the boss dies.
	/// </summary>
	private enum State
	{
		NONE,
		INTRO,
		FLY_IN,	
		SWEEPING,
		ATTACK,
		IDLE_BACKGROUND,
        HURT,
        SPAWNING_ENEMIES

	}
	

    /// <summary>
    /// Set by Begin; until then Update fades funnel lifebars but runs none of the state logic.
    /// </summary>
    private bool _hasBegun = false;
    /// <summary>
    /// Becomes true once funnels 2 and 3 are both full; from then on fly-ins use the attack clips
    /// and the crush check, and lead into ATTACK rather than SWEEPING.
    /// </summary>
    private bool _isAngry = false;

    /// <summary>
    /// Replaces the serialized _director with whatever ActivationControl.ResolveReference returns
    /// for it.
    /// </summary>
    public void ResolveReferences()
    {
        _director = ActivationControl.ResolveReference(_director);
    }
	
	private State _state = State.INTRO;

    private Transform _graphics;

    public bool _debugTakeOneHit;

    public ButlerEventDirector _director;

    public Funnel[] _funnels;

    public Animation _funnelbotSpawnLidL;
    public Animation _funnelbotSpawnLidR;

    public Transform _funnelbotSpawnPointL;
    public Transform _funnelbotSpawnPointR;

    public Transform _missileSpawnPointL;
    public Transform _missileSpawnPointR;

    public GameObject _missilePrefab;

    public GameObject _noseExplosion;

    public GameObject _dieExplosion;
    public Transform[] _dieExplosionPoints;

    public float _boundsMin;
    public float _boundsMax;

    /// <summary>
    /// Fly-in destination; OnMovableObjectBroke clamps its x to the bounds, and while angry it
    /// keeps sliding toward the nearest player during FLY_IN.
    /// </summary>
    private Vector3 _target;

    /// <summary>
    /// Seconds spent in ATTACK; reset to zero when ATTACK starts.
    /// </summary>
    private float _timer = 0.0f;

    private bool _isDead = false;

    /// <summary>
    /// True until the first retreat or hurt; selects fly_to_sweep and starting the music instead of
    /// detect and an awake voice line.
    /// </summary>
    private bool _isFirstFlyIn = true;


    /// <summary>
    /// Lifebar opacity per funnel in the range 0..1, one slot for each funnel index 0 to 3.
    /// </summary>
    private float[] _funnelLifebarAlphas;

    /// <summary>
    /// Box tested against players at the end of each sweep cycle; Update repositions it every
    /// frame, 30 units above the boss.
    /// </summary>
    private BVAABB _actionVolume = null;

    private PlayerBase _currentTargetPlayer = null;

    /// <summary>
    /// Where the current fly-in started; FLY_IN interpolates from here toward _target.
    /// </summary>
    private Vector2 _flyInPosition = Vector2.zero;

    public GameObject _funnelEffectHurt;
    public GameObject _funnelEffectFinalHurt;

    public Transform _transformDustpan;
    public Transform _transformBrush;

    public GameObject _effectDustpanExplosion;
    public GameObject _effectBrushExplosion;

    /// <summary>
    /// Box between the hands that kills overlapping players during the angry entrance.
    /// </summary>
    private BVAABB _crushAABB = null;

    public Transform _transformHandL;
    public Transform _transformHandR;


    /// <summary>
    /// Count of consecutive missiles that did not target a player; once it exceeds five, the next
    /// missile is forced to target.
    /// </summary>
    private int _missileDuds = 0;

#region Sound

    /// <summary>
    /// Source transform for most voice and effect sounds; Update keeps its z at 0.
    /// </summary>
    private Transform _soundPoint;


    public AudioClip _audioHurt;
    public AudioClip _audioHit;
    public AudioClip _audioDie;
    public AudioClip _audioCharge;
    public AudioClip _audioChargeAttack;
    public AudioClip _audioLift;
    public AudioClip _audioLiftCircle;
    public AudioClip _audioIdle;
    public AudioClip _audioSpawnEnemy;
    public AudioClip[] _audioBrush;
    public AudioClip[] _audioDialogSneeze;
    public AudioClip[] _audioDialogAwake;
    public AudioClip[] _audioDialogAttack;
    public AudioClip[] _audioDialogHurt;
    public AudioClip[] _audioDialogHit;
    public AudioClip[] _audioDialogHello;

    private AudioObject _audioObjectIdle;

    /// <summary>
    /// AudioObjects started by this class, released in OnDestroy; Update trims the list to the
    /// latest 50.
    /// </summary>
    private List<AudioObject> _audioObjects;
#endregion

    /// <summary>
    /// Includes inactive children, so SetCollisionEnabled can toggle colliders whatever their
    /// active state.
    /// </summary>
    private Collider[] _colliders;
    private ButlerTrigger[] _butlerTriggers;

    /// <summary>
    /// Sets clip wrap modes, speeds and layers, resets runtime state and moves the boss onto y = 0,
    /// z = 0. It then disables collisions, hides the renderers and turns funnels off until Begin.
    /// </summary>
    public override void Start()
    {
        _graphics = transform.FindChild("_Graphics");
        _animation = _graphics.GetComponent<Animation>();

        _soundPoint = transform.FindChild("_SoundPoint");

        _animation["normal_idle"].wrapMode = WrapMode.Loop;
        _animation["sweep_loop"].wrapMode = WrapMode.Loop;
        _animation["sweep_loop_attack"].wrapMode = WrapMode.ClampForever;
        _animation["sweep_loop_attack"].speed = 0.6f;
        _animation["sweep_attack_to_idle"].wrapMode = WrapMode.Once;
        _animation["fly_to_sweep"].wrapMode = WrapMode.Once;
        _animation["detect"].wrapMode = WrapMode.Once;
        _animation["head_fire"].wrapMode = WrapMode.Loop;
        _animation["head_fire"].speed = 1.333f;

        // Limits head_fire to the neck bone and its descendants so that, on layer 1, it plays over
        // the body animation.
        _animation["head_fire"].AddMixingTransform(
            _graphics.FindChild("Butler_Root/Butler_Hips/Butler_Spine/Butler_Spine1/Butler_Spine2/Butler_Neck"));

        _animation["head_fire"].layer = 1;

        _animation["explode"].wrapMode = WrapMode.ClampForever;

        _animation["enter_player_layer"].wrapMode = WrapMode.ClampForever;
        _animation["enter_player_layer_attack"].wrapMode = WrapMode.ClampForever;

        _animation["fly_to_sweep"].wrapMode = WrapMode.ClampForever;

        AnimationState hurtAnimLeft = _animation["sweep_loop_hurt_right"];
        AnimationState hurtAnimRight = _animation["sweep_loop_hurt_left"];

        // Both looping hurt sways are additive on layer 1, so they add motion on top of the sweep
        // instead of replacing it.
        hurtAnimLeft.wrapMode = 
        hurtAnimRight.wrapMode = WrapMode.Loop;

        hurtAnimLeft.blendMode = 
        hurtAnimRight.blendMode = AnimationBlendMode.Additive;

        hurtAnimLeft.layer = hurtAnimRight.layer = 1;

        // Prepares the three one-shot hit reactions that OnFunnelTriggered picks at random:
        // additive, layer 5, and limited to the neck branch.
        for(int i = 0; i < 3; i++)
        {
            AnimationState anim = null;

            if(i == 0)
            {
                anim = _animation["sweep_left_hurt"];
            }
            if(i == 1)
            {
                anim = _animation["sweep_middle_hurt"];
            }
            if(i == 2)
            {
                anim = _animation["sweep_right_hurt"];
            }

            anim.wrapMode = WrapMode.Once;
            anim.layer = 5;
            anim.blendMode = AnimationBlendMode.Additive;
           
            anim.AddMixingTransform(
                _graphics.FindChild("Butler_Root/Butler_Hips/Butler_Spine/Butler_Spine1/Butler_Spine2/Butler_Neck"));
        }

        _funnelbotSpawnLidL["ButlerLidOpening"].wrapMode = WrapMode.ClampForever;
        _funnelbotSpawnLidR["ButlerLidOpening"].wrapMode = WrapMode.ClampForever;

        _funnelbotSpawnLidL["ButlerLidClosing"].wrapMode = WrapMode.ClampForever;
        _funnelbotSpawnLidR["ButlerLidClosing"].wrapMode = WrapMode.ClampForever;

        // Makes every pair of the boss's own colliders ignore each other, so its parts do not push
        // against one another; the pair loop is quadratic in the collider count but runs once.
        Collider[] colliders = GetComponentsInChildren<Collider>();

        foreach(Collider c0 in colliders)
        {
            foreach(Collider c1 in colliders)
            {
                if(c0 != c1)
                {
                    Physics.IgnoreCollision(c0, c1);
                }
            }
        }

        // Shows the intact funnel models and hides the broken ones; OnFunnelTriggered swaps them
        // when a funnel fills.
        foreach(Funnel f in _funnels)
        {
            f.transform.FindChild("funnel").gameObject.SetActiveRecursively(true);
            f.transform.FindChild("funnelBroken").gameObject.SetActiveRecursively(false);
        }

        _colliders = GetComponentsInChildren<Collider>(true);
        _butlerTriggers = _graphics.GetComponentsInChildren<ButlerTrigger>();



        _hasBegun = false;


        _isDead = false;
        _isFirstFlyIn = true;

        _funnelLifebarAlphas = new float[4];
        _funnelLifebarAlphas[0] = 0.0f;
        _funnelLifebarAlphas[1] = 0.0f;
        _funnelLifebarAlphas[2] = 0.0f;
        _funnelLifebarAlphas[3] = 0.0f;

        _missileDuds = 0;

        _currentTargetPlayer = null;

        _flyInPosition = Vector2.zero;

        _actionVolume = new BVAABB();
        _actionVolume._extents = new Vector3(19,22,10);

        _crushAABB = new BVAABB();
        _crushAABB._extents = new Vector3(4f, 1, 2);

        Vector3 pos = transform.position;
        pos.y = 0;
        pos.z = 0;

	    transform.position = pos;

        _audioObjects = new List<AudioObject>();

        SetCollisionEnabled(false);

        // Resets a static counter on the missile class; OnShootMissile makes missiles target
        // players only while it is below 15.
        ButlerHomingMissile._count = 0;
        _state = State.INTRO;
        Show(false);
        SetFunnelsEnabled(false);
    }

    /// <summary>
    /// Starts the encounter by triggering the fly-in toward position (x clamped to the bounds) and
    /// showing the boss. A looping idle sound then follows the hips bone. It relies on Start having
    /// created _audioObjects and set _state to INTRO.
    /// </summary>
    public void Begin(Vector3 position)
    {
        _hasBegun = true;
        OnMovableObjectBroke(position);

        Show(true);

        _audioObjectIdle = MM.Get._audioManager.PlaySound(_audioIdle, true, _graphics.FindChild("Butler_Root/Butler_Hips"));
        _audioObjectIdle._immuneToMusicBox = true;

        _audioObjects.Add(_audioObjectIdle);

        // If the angry phase was already reached, the brush and dustpan are removed.
        if(_isAngry)
        {
            Destroy(_transformBrush.gameObject);
            Destroy(_transformDustpan.gameObject);
        }
    }

    public bool HasBegun()
    {
        return _hasBegun;
    }



    public override void OnDestroy()
    {
        base.OnDestroy();

        // Walks backwards and releases each tracked sound; ref acts on the local copy, so the list
        // entries themselves are not overwritten.
        for(int i = _audioObjects.Count-1; i >= 0; i--)
        {
            AudioObject audioObject = _audioObjects[i];
            AudioObject.Release(ref audioObject);
        }

    }

    /// <summary>
    /// Turns all skinned mesh, mesh and particle renderers under the graphics root on or off;
    /// collisions are toggled separately by SetCollisionEnabled.
    /// </summary>
    private void Show(bool b)
    {
        SkinnedMeshRenderer[] r0 = _graphics.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach(SkinnedMeshRenderer r in r0)
        {
            r.enabled = b;
        }

        MeshRenderer[] r1 = _graphics.GetComponentsInChildren<MeshRenderer>();

        foreach(MeshRenderer r in r1)
        {
            r.enabled = b;
        }

        ParticleRenderer[] r2 = _graphics.GetComponentsInChildren<ParticleRenderer>();

        foreach(ParticleRenderer r in r2)
        {
            r.enabled = b;
        }

    }


	/// <summary>
	/// Smooth bump centred at c with half-width w: it is 1 at x == c and falls to 0 at distance w.
	/// For example, c = 0, w = 2, x = 1 gives x = 0.5, and 1 - 0.25 * 2 = 0.5.
	/// </summary>
	float CubicPulse( float c, float w, float x )
	{
	    x = Mathf.Abs(x - c);
	    if( x > w ) return 0.0f;
	    x /= w;
	    return 1.0f - x*x*(3.0f-2.0f*x);
	}

    public override void Update()
    {
        if (PidTimer._isPaused)
            return;


        // While dead, it waits for explode to reach normalizedTime 1, then deactivates the whole
        // object; nothing else runs.
        if(_isDead)
        {
            if(_animation.IsPlaying("explode"))
            {
                float timer = _animation["explode"].normalizedTime;

                if(timer >= 1.0)
                {
                    gameObject.SetActiveRecursively(false);
                }
            }
            return;
        }


        float i = PidTimer._deltaTime;

        // Removing from the front drops the oldest additions and keeps the 50 most recent.
        if(_audioObjects.Count > 50)
        {
            _audioObjects.RemoveRange(0, _audioObjects.Count - 50);
        }

        _actionVolume._position = transform.position + Vector3.up * 30;

        if (EditorInterface.Get._layerAI)
        {
            _actionVolume.RenderWireframe(Color.green);
        }

        // Expects at least four funnels. A lifebar fades in at 3 per second while any player is
        // within 3.75 units (squared 225 / 16 = 14.0625) and fades out at 1.5 per second
        // otherwise, so a full fade-in takes about a third of a second and a fade-out about two
        // thirds.
        for(int fi = 0; fi < 4; fi++)
        {
            Funnel funnel = _funnels[fi];

            bool show = false;

            foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
            {
                if((p._aabb._position - (funnel.transform.position)).sqrMagnitude < (15 * 15) / 16.0f)
                {
                    show = true;
                }
            }

            if(show)
            {
                _funnelLifebarAlphas[fi] += i * 3;
            }
            else
            {
                _funnelLifebarAlphas[fi] -= i * 1.5f;
            }

            _funnelLifebarAlphas[fi] = Mathf.Clamp01(_funnelLifebarAlphas[fi]);

            funnel._lifebar.SetAlpha(_funnelLifebarAlphas[fi]);

        }


        // The lifebar fading above runs before Begin; the state machine below does not.
        if (!_hasBegun)
        {
            return;
        }

        // Drifts on two sine waves of different frequency and phase, at most 3 units per second in
        // x and 2.5 in y, clamped to x -20..50 and y -3..10. The director is asked every frame
        // whether to spawn.
        if(_state == State.IDLE_BACKGROUND)
        {
            
            
            Vector3 position = transform.position;

            float timer = PidTimer._time * 1.2f + 123;

            position.x += (Mathf.Sin(timer) * 3.0f * i);

            float timer2 = PidTimer._time * 0.9f + 888;

            position.y += (Mathf.Sin(timer2) * 2.5f * i);

            position.x = Mathf.Clamp(position.x, -20, 50);
            position.y = Mathf.Clamp(position.y,  -3, 10);

            _director.SpawnChinaMaybe();

            transform.position = position;


           
        }
        else if(_state == State.FLY_IN)
        {
            // This clip choice has to match the clip started in OnMovableObjectBroke, otherwise
            // the interpolation below is skipped.
            string animName = (_isAngry) ? ("enter_player_layer_attack") : ("enter_player_layer");

            if(_isFirstFlyIn)
            {
                animName = "fly_to_sweep";
            }

            if(_animation.IsPlaying(animName))
            {
                // Travel completes when the clip is two thirds done (0.667 * 1.5 = 1), eased by
                // SmoothStep. At normalizedTime 0.333 the raw value is 0.5, and SmoothStep leaves
                // 0.5 unchanged; y ends at 0.
                float timer = Mathf.SmoothStep(0,1, Mathf.Clamp01(_animation[animName].normalizedTime * 1.5f + 0.0f/60.0f));

                Vector3 position = transform.position;

                position.x = Mathf.Lerp(_flyInPosition.x, _target.x, timer);
                position.y = Mathf.Lerp(_flyInPosition.y, 0, timer);

                transform.position = position;

                // While angry, the target x creeps toward the nearest player's clamped x by at
                // most 1.25 units per second, about 0.021 units in a 1/60 s frame.
                if(_isAngry)
                {
                    PlayerBase player = MM.Get._playerManager.GetClosestPlayer(_target);

                    if(player != null)
                    {
                        Vector3 p = player._aabb._position;

                        p.x = Mathf.Clamp(p.x, _boundsMin, _boundsMax);     

                        _target.x = Mathf.Clamp(p.x, _target.x - i * 1.25f, _target.x + i * 1.25f);                           
                    }

                }

                // When the entrance clip finishes, the sweep loop or its attack variant starts;
                // the state change waits for the checks below.
                float temp = _animation[animName].normalizedTime;
                if (temp >= 1.0f)
                {
                    PlayAnim((_isAngry) ? ("sweep_loop_attack") : ("sweep_loop"));
                }

                // From 4 seconds into the angry entrance, a box with extents 4 by 1 by 2, centred
                // between the hands, lowered by 2 and set to z 0, kills player 0 or 1 on overlap.
                if(_isAngry)
                {
                    float enterAnimTime = _animation["enter_player_layer_attack"].time;

                    if(enterAnimTime >= 4.0f)
                    {
                        _crushAABB._position = (_transformHandL.position + _transformHandR.position) * 0.5f;
                        _crushAABB._position.y -= 2;
                        _crushAABB._position.z = 0;

                        if(EditorInterface.Get._layerAI || EditorInterface.Get._layerGameplay)
                        {
                            _crushAABB.RenderWireframe(Color.red);
                        }

                        PlayerBase player = null;

                        player = MM.Get._playerManager.GetPlayer(0);
                        if(player != null && player._aabb.Intersects(_crushAABB))
                        {
                            player.Die();
                        }

                        player = MM.Get._playerManager.GetPlayer(1);
                        if(player != null && player._aabb.Intersects(_crushAABB))
                        {
                            player.Die();
                        }

                    }                                               

                }

            }

            // FLY_IN ends once the sweep loop has full weight, and the funnels become active so
            // they can be hit.
            if(_animation["sweep_loop"].weight >= 1.0f)
            {
                _state = State.SWEEPING;

                SetFunnelsEnabled(true);
            }

            // The attack loop clamps forever, so normalizedTime 1 marks one full play; ATTACK then
            // starts its timer from zero.
            if(_animation["sweep_loop_attack"].normalizedTime >= 1.0f)
            {
                _state = State.ATTACK;

                SetFunnelsEnabled(true);

                _timer = 0.0f;
            }

            // head_fire is enabled from 15 percent of the attack loop; ATTACK then drives its
            // weight.
            if(_animation["sweep_loop_attack"].normalizedTime >= 0.15f)
            {
                _animation["head_fire"].enabled = true;
            }

        }
        else if(_state == State.SWEEPING)
        {
            // On the last frame of a sweep cycle, the boss retreats if no player overlaps the
            // action volume; if any player does, it sweeps another cycle.
            if(_animation["sweep_loop"].time + i >= _animation["sweep_loop"].length)
            {
                bool soleOccupant = false;

                foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
                {
                    if(player._aabb.Intersects(_actionVolume))
                    {
                        soleOccupant = true;
                    }
                }

                if(!soleOccupant)
                {
                    // Retreating turns off the hurt sways, collisions and funnels, switches to
                    // IDLE_BACKGROUND and starts the director's RespawnChina coroutine. Clearing
                    // _isFirstFlyIn makes later fly-ins go through detect.
                    blendInAnimPlusRedirect("sweep_to_idle", "normal_idle", 1.5f, 2.0f);

                    _animation["sweep_loop_hurt_right"].enabled = false;
                    _animation["sweep_loop_hurt_left"].enabled = false;

                    SetCollisionEnabled(false);


                    SetFunnelsEnabled(false);

                    _state = State.IDLE_BACKGROUND;
                    _isFirstFlyIn = false;

                    StartCoroutine(_director.RespawnChina(3));

                    _director.CameraShake("FlyOut");

                    _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioLift, false, _soundPoint));

                    foreach(ButlerTrigger g in _butlerTriggers)
                    {
                        if(g != null)
                        {
                            g.ForceGravityProof(true);
                        }
                    }
                }
            }
        }
        else if(_state == State.ATTACK)
        {
            // head_fire weight rises from 0 to 1 over the first 0.25 s (timer * 4); after 15 s the
            // boss retreats as in SWEEPING, but through sweep_attack_to_idle.
            _timer += i;

            _animation["head_fire"].weight = Mathf.Clamp01(_timer * 4.0f);

            if(_timer > 15.0f)
            {
                blendInAnimPlusRedirect("sweep_attack_to_idle", "normal_idle", 0.0f, 2.0f);

                _animation["sweep_loop_hurt_right"].enabled = false;
                _animation["sweep_loop_hurt_left"].enabled = false;

                _animation["head_fire"].enabled = false;

                SetCollisionEnabled(false);

                SetFunnelsEnabled(false);

                _state = State.IDLE_BACKGROUND;
                _isFirstFlyIn = false;

                StartCoroutine(_director.RespawnChina(3));

                _director.CameraShake("FlyOut");


                _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioLift, false, _soundPoint));

                foreach(ButlerTrigger g in _butlerTriggers)
                {
                    if(g != null)
                    {
                        g.ForceGravityProof(true);
                    }
                }
            }
        }
        else if(_state == State.HURT)
        {
          
            // Chases the player who last affected the hit funnel at up to 12 * normalizedTime
            // units per second, so it starts still and speeds up as hurt plays. At normalizedTime
            // 0.5 and a 1/60 s frame, that is 0.1 units.
            float normalizedTime = _animation["hurt"].normalizedTime;

            Vector3 position = transform.position;

            if(_currentTargetPlayer != null)
            {
                position.x = Mathf.Clamp(_currentTargetPlayer._aabb._position.x, position.x - i * 12 * normalizedTime, position.x + i * 12 * normalizedTime);
            }

            transform.position = position;

            // When figure_8 is reached, its time is saved and restored around
            // blendInAnimPlusRedirect so playback continues from where it was, with
            // figur_8_to_idle named as the follow-up.
            if(_animation.IsPlaying("figure_8"))
            {

                float t = _animation["figure_8"].time;

                blendInAnimPlusRedirect("figure_8", "figur_8_to_idle", 0.0f, 0.0f);

                _animation["figure_8"].time = t;


                _state = State.SPAWNING_ENEMIES;
            }

            _isFirstFlyIn = false;

            // Gravity-proofing is applied again every frame in HURT; null checks skip triggers
            // whose objects were destroyed.
            foreach(ButlerTrigger g in _butlerTriggers)
            {
                if(g != null)
                {
                    g.ForceGravityProof(true);
                }
            }

        }
        else if(_state == State.SPAWNING_ENEMIES)
        {
            // The same chase as in HURT, at a fixed 12 units per second.
            Vector3 position = transform.position;

            if(_currentTargetPlayer != null)
            {
                position.x = Mathf.Clamp(_currentTargetPlayer._aabb._position.x, position.x - i * 12, position.x + i * 12);
            }

            transform.position = position;



            // When figur_8_to_idle takes over, the lids close and the boss returns to
            // IDLE_BACKGROUND, where another broken object can call it back once normal_idle
            // plays.
            if(_animation.IsPlaying("figur_8_to_idle"))
            {
                float t = _animation["figur_8_to_idle"].time;

                blendInAnimPlusRedirect("figur_8_to_idle", "normal_idle", 0.0f, 0.5f);

                _animation["figur_8_to_idle"].time = t;

                _funnelbotSpawnLidL.Play("ButlerLidClosing");
                _funnelbotSpawnLidR.Play("ButlerLidClosing");


                _director.CameraShake("FlyOut");

                _state = State.IDLE_BACKGROUND;
            }
        }

        
        updateAnimRedirects();


        // Keeps the sound source on the z = 0 plane whatever the animation does to it.
        Vector3 soundPoint = _soundPoint.position;
        soundPoint.z = 0;

        _soundPoint.position = soundPoint;
    }

 

    /// <summary>
    /// Funnels are switched on when a sweep or attack begins and off on retreat, hurt or death.
    /// </summary>
    private void SetFunnelsEnabled(bool b)
    {
        foreach(Funnel f in _funnels)
        {
            f.enabled = b;
        }
    }


    /// <summary>
    /// Acts only in INTRO, or in IDLE_BACKGROUND with normal_idle playing; otherwise the call
    /// changes nothing. The fly-in starts from the current position toward position with x clamped
    /// to _boundsMin.._boundsMax, and it turns collisions on.
    /// </summary>
    public void OnMovableObjectBroke(Vector3 position)
    {

        if(_state == State.INTRO || (_state == State.IDLE_BACKGROUND && _animation.IsPlaying("normal_idle")))
        {
            position.x = Mathf.Clamp(position.x, _boundsMin, _boundsMax);          
            

            _state = State.FLY_IN;      

            _target = position;

            _flyInPosition.x = transform.position.x;
            _flyInPosition.y = transform.position.y;

            _director.CameraShake("FlyIn");

            SetCollisionEnabled(true);

            foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
            {
                p.TurnHat();
            }
     

            // The first fly-in starts the music; later ones play a random awake line.
            if(_isFirstFlyIn)
            {
                _director.BeginMusic();
            }
            else
            {
                _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioDialogAwake[Random.Range(0,_audioDialogAwake.Length)], false, _soundPoint));
            }

            // Angry entrances and later calm entrances go through detect first; the first calm one
            // plays fly_to_sweep directly.
            if(_isAngry)
            {
                blendInAnimPlusRedirect("detect", "enter_player_layer_attack", 0.0f, 0.0f);

                _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioChargeAttack, false, _soundPoint));
            }
            else
            {
                if(_isFirstFlyIn)
                {
                    PlayAnim("fly_to_sweep");
                }
                else
                {
                    blendInAnimPlusRedirect("detect", "enter_player_layer", 0.0f, 0.0f);
                }
                AudioObject audioObject;
                _audioObjects.Add(audioObject = MM.Get._audioManager.PlaySound(_audioCharge, false, _soundPoint));

                audioObject._immuneToMusicBox = true;
            }


            // Triggers lose gravity-proofing while the boss is in the fighting layer; retreat and
            // hurt set it again.
            foreach(ButlerTrigger g in _butlerTriggers)
            {
                if(g != null)
                {
                    g.ForceGravityProof(false);
                }
            }

        }
    }
    public void OnPreAttackImpact()
    {
        _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioDialogAttack[Random.Range(0,_audioDialogAttack.Length)], false, _soundPoint));
    }

    public void OnPreShootMissile()
    {
        _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioDialogSneeze[Random.Range(0,_audioDialogSneeze.Length)], false, _soundPoint));
    }

    /// <summary>
    /// Fires one missile from each side. A missile targets a player if a one-in-three roll succeeds
    /// or more than five duds came in a row, and ButlerHomingMissile._count is below 15. For
    /// example, after six duds _missileDuds is 6, so the next missile targets if the count allows,
    /// and the counter resets.
    /// </summary>
    public void OnShootMissile()
    {
        for(int i = 0; i < 2; i++)
        {
            Transform spawnPointShoot = (i == 0) ? (_missileSpawnPointL) : (_missileSpawnPointR);

            GameObject instance = MM.Get._prefabPoolManager.GetInstance(_missilePrefab);
            instance.transform.position = spawnPointShoot.position;
            instance.transform.rotation = Quaternion.LookRotation(spawnPointShoot.forward);

            ButlerHomingMissile missile = instance.GetComponent<ButlerHomingMissile>();

            missile._butler = this;
            missile._attackPlayer = ((Random.value < 0.333f || _missileDuds > 5) && ButlerHomingMissile._count < 15);
            missile.Reset();

            if(!missile._attackPlayer)
            {
                _missileDuds++;
            }
            else
            {
                _missileDuds = 0;
            }

            // A pooled nose flash is placed at the muzzle and parented under the level root.
            GameObject nose = MM.Get._prefabPoolManager.GetInstance(_noseExplosion);

            nose.transform.position = spawnPointShoot.position;
            nose.transform.rotation = Quaternion.LookRotation(spawnPointShoot.forward);

            nose.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
            
        }
    }

    public void OnSpawnEnemy(Vector3 position)
    {
        position.z = 0;

        _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioSpawnEnemy, false, position));
    }

    /// <summary>
    /// Index into _dieExplosionPoints that wraps around; with three points, the callbacks use 0, 1,
    /// 2, 0 and so on.
    /// </summary>
    private int _explosionPointIndex = 0;

	public void OnExplosionDieCallback()
    {
        Transform t = _dieExplosionPoints[_explosionPointIndex].transform;



        GameObject explosion = (GameObject)Instantiate(_dieExplosion, t.position, t.rotation);
        explosion.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;

        _explosionPointIndex++;
        _explosionPointIndex = _explosionPointIndex % _dieExplosionPoints.Length;
    }

    public void OnSweepStart()
    {
        _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioBrush[Random.Range(0,_audioBrush.Length)], false, _soundPoint));
    }

    /// <summary>
    /// Every hit spawns the hurt effect at the funnel exit. A hit that fills the funnel adds the
    /// final effect, a bigger shake and heavier sounds.
    /// </summary>
    public void OnFunnelTriggered(Funnel funnel)
    {
        GameObject funnelHit = (GameObject)Instantiate(_funnelEffectHurt, funnel.GetExitPoint(), funnel.transform.rotation);

        funnelHit.transform.parent = funnel.transform;

        if(funnel.IsFull())
        {
            GameObject funnelHitFinal = (GameObject)Instantiate(_funnelEffectFinalHurt, funnel.GetExitPoint(), funnel.transform.rotation);
            funnelHitFinal.transform.parent = funnel.transform;

            _director.CameraShake("FunnelDestroy");

            _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioHit, false, funnel.transform.position));
            _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioDialogHurt[Random.Range(0,_audioDialogHurt.Length)], false, _soundPoint));
        }
        else
        {
            _director.CameraShake("FunnelHit");

            _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioHurt, false, funnel.transform.position));
            _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioDialogHit[Random.Range(0,_audioDialogHit.Length)], false, _soundPoint));
        }




        // A full funnel is swapped for its broken model, the hurt sway and head_fire stop, and
        // collisions turn off. The boss dies only when every funnel is full; otherwise it enters
        // HURT and chases the funnel's last affecting player.
        if(funnel.IsFull())
        {
            funnel.transform.FindChild("funnel").gameObject.SetActiveRecursively(false);
            funnel.transform.FindChild("funnelBroken").gameObject.SetActiveRecursively(true);           


            _animation["sweep_loop_hurt_right"].enabled = false;
            _animation["sweep_loop_hurt_left"].enabled = false;

            _animation["head_fire"].enabled = false;

            // Filling funnels 2 and 3 makes the boss angry; the first time this happens, the brush
            // and dustpan explode and are destroyed.
            if(_funnels[2].IsFull() && _funnels[3].IsFull())
            {
                if(!_isAngry)
                {
                    Instantiate
                    (
                        _effectBrushExplosion, 
                        _transformBrush.transform.position, 
                        Quaternion.identity
                    );

                    Instantiate
                    (
                        _effectDustpanExplosion, 
                        _transformDustpan.transform.position, 
                        Quaternion.identity
                    );

                    Destroy(_transformBrush.gameObject);
                    Destroy(_transformDustpan.gameObject);
                }

                _isAngry = true;
            }

            SetCollisionEnabled(false);

            _isDead = true;

            foreach(Funnel f in _funnels)
            {
                if(!f.IsFull())
                {
                    _isDead = false;
                }
            }

            if(_isDead)
            {
                _director.OnButlerDied();

		        _state = State.NONE;

		        _animation.Play("explode");
                

                _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioDie, false, _soundPoint));
                AudioObject.Release(ref _audioObjectIdle);
            }
            else
            {
                _state = State.HURT;

                blendInAnimPlusRedirect("hurt", "figure_8", 0, 0);

                StartCoroutine(_director.RespawnChina(4));

                _currentTargetPlayer = funnel.GetLastPlayerAffecting();

                _audioObjects.Add(MM.Get._audioManager.PlaySound(_audioLiftCircle, false, _soundPoint));

                _director.CameraShake("Figure8");
            }


            SetFunnelsEnabled(false);
        }



        // A hit that does not fill the funnel plays one of three additive reactions, chosen by
        // Random.Range(0,3), which yields 0, 1 or 2, restarted from time 0.
        if(!funnel.IsFull())
        {
            int r = Random.Range(0,3);

            AnimationState anim = null;

            if(r == 0)
            {
                anim = _animation["sweep_left_hurt"];
            }
            if(r == 1)
            {
                anim = _animation["sweep_middle_hurt"];
            }
            if(r == 2)
            {
                anim = _animation["sweep_right_hurt"];
            }

            anim.time = 0.0f;

            _animation.Play(anim.name);
        }
    }

    /// <summary>
    /// Opens the left lid for index 0 or the right lid for index 1, and no lid for any other index,
    /// then yields a single ContinueEvent.
    /// </summary>
    public IEnumerable OpenHatch(int index)
    {
        if(index == 0)
        {
            _funnelbotSpawnLidL.Play("ButlerLidOpening");
        }
        if(index == 1)
        {
            _funnelbotSpawnLidR.Play("ButlerLidOpening");
        }

        yield return new ContinueEvent();
    }

    private void SetCollisionEnabled(bool b)
    {
        foreach(Collider c in _colliders)
        {
            // Collider references whose objects were destroyed, such as on the brush and dustpan,
            // compare equal to null and are skipped.
            if(c != null)
            {
                c.enabled = b;
            }
        }
    }

    public bool IsDead()
    {        
        return _isDead;
    }


    /// <summary>
    /// Draws vertical lines at the two x bounds that clamp fly-in targets.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(new Vector3(_boundsMin, -100.0f, 0.0f), new Vector3(_boundsMin, 100.0f, 0.0f));
        Gizmos.DrawLine(new Vector3(_boundsMax, -100.0f, 0.0f), new Vector3(_boundsMax, 100.0f, 0.0f));
    }
}
