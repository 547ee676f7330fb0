/*
 * Runs a feeding boss fight. Slot wheels pick an order of three different crate types, and crates
 * that enter the mouth collider are checked against that order one by one. Each completed order
 * raises _timesFed, and that count decides every later stage. After two completed orders the boss
 * turns off and saves a flag, so a reload resumes at stage two. From stage two, opening the mouth
 * starts the laser field, dispensers and spikes, and deactivate events roll new orders. Animations
 * are chained through _animationRedirect, which Update cross-fades to when the current clip stops;
 * that chain closes the mouth, releases the floor and, after four feedings, calls Death.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Gourmand : PidBehaviour, ICollisionBehaviour, IInstanceReferencee
{
    public CameraModifier _angryShake;
    public CameraModifier _deathShake;
    public GameObject _preCombatLighting;
    public GameObject _postCombatLighting;
    public GourmandLaserField _laserField;
    public GourmandFloor _floor;
    public GourmandDispenser[] _dispensers;
    public EventScript _bottomDispenser;
    /// <summary>
    /// Shown and folded out together by SetDispenser; Update's DeactivateFolds switches off any of
    /// these whose T is back at exactly 0.
    /// </summary>
    public FoldBehavior[] _dispenserFoldBehaviours;
    /// <summary>
    /// Laser emitters: Attack shows them and folds them out, and FoldLaser folds them back and
    /// hides them.
    /// </summary>
    public FoldBehavior[] _foldOutCombat;
	public ConveyorBeltSpike[] _spikeSetOne;
	public ConveyorBeltSpike[] _spikeSetTwo;
	/// <summary>
	/// ActivateBottom toggles elements 2 and 3 by index, so this array needs at least four belts.
	/// </summary>
	public ConveyorBelt[] _conveyorBelts;
	/// <summary>
	/// RandomOrder drives the first three wheels, one per order slot.
	/// </summary>
	public SlotWheel[] _slots;
    /// <summary>
    /// Kept in step with the order: LightUpWithDelay lights screen i when order slot i is matched.
    /// </summary>
    public Renderer[] _screens;
    /// <summary>
    /// Tint of an unlit screen; SetScreen uses white for a lit one.
    /// </summary>
    public Color _screenColor = new Color(0.32941177f, 0.29803923f, 0.19215687f, 1f);

    public DialogController _dialog;
    public Transform _spitPos;
    public Transform _mouth;
    public Transform _jaw;
	public Transform _checkPoint;

	public GameObject _inhale;
	private ParticleSystem[] _inhaleSystems;
	/// <summary>
	/// Both kinds are cached in Start from _inhale so SetInhale can switch the particle systems and
	/// the legacy emitters together.
	/// </summary>
	private ParticleEmitter[] _inhaleEmitters;

    public GameObject _beamPrefab;
    public Damage _damage;
    public Material _redMaterial;
    
    public AudioClip _bossMusic, _bossMusicLoop;
    public Transform _spit;
    /// <summary>
    /// Indexed by order slot in LightUpWithDelay, so there must be one clip per slot.
    /// </summary>
    public AudioClip[] _fedSounds;
    public AudioClip[] _spitSounds;
    public AudioClip[] _angrySounds;
    public AudioClip[] _comaSounds;
    public AudioClip[] _chewSounds;
    public AudioClip _failedFedSound;
    public AudioClip _slotSpinSound;
    public AudioClip _idleSound;
    public AudioClip _leanSound;
    public AudioClip _kickSound;
    public AudioClip _mouthForceSound;
    public AudioClip _mouthCloseSound;
	public AudioClip _suckSound;
	/// <summary>
	/// Indexed by _spitColor, which is the food type of the last rejected crate, so every food type
	/// needs an entry.
	/// </summary>
	public Material[] _spitMats;

	/// <summary>
	/// Handles to the looping idle and suck sounds, kept so that AudioObject.Release can stop them
	/// later.
	/// </summary>
	private AudioObject _idleObject;
	private AudioObject _suckObject;

    private Renderer _renderer;

    [HideInInspector]
    public GravityBeam _gb;

    /// <summary>
    /// Seconds left before SpawnAllFour while an order is open. RandomOrder sets it to 12, and it
    /// is allowed to go below zero so the spawn runs only once per order.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Either three different types from RandomOrder, or empty while eaten crates are not checked:
    /// before the first order, during an Attack and after the second feeding.
    /// </summary>
    private GourmandFoodCrate.Type[] _currentOrder;
    private GourmandFoodCrate.Type[] _currentSpawnPattern;

    /// <summary>
    /// Index of the next expected crate in _currentOrder, which is also the number of correct
    /// crates eaten in the current order.
    /// </summary>
    private int _currentEaten;
    /// <summary>
    /// Completed orders. 0 and 1 are the calm stages. 2 is reached when TurnOff runs, or restored
    /// from the saved flag. 3 and 4 are the angry stages, and reaching 4 leads through the fall
    /// animation to Death.
    /// </summary>
    private int _timesFed;
	private int _spitColor;

    [HideInInspector]
    public bool _mouthOpen;
    private bool _active;

    private Animation _animation;
    /// <summary>
    /// Clip to cross-fade to once the current clip stops. When Update plays it, Update also picks
    /// the next one; an empty string means nothing is queued.
    /// </summary>
    private string _animationRedirect = string.Empty;

	public bool Active
	{
		// True only while activated at the angry stages 2 and 3.
		get { return _active && _timesFed >= 2 && _timesFed < 4; }
	}

    public override void Start()
    {

        // A finished fight is put straight into its end state and the boss is destroyed, so none
        // of the setup below runs.
        if (MM.Get._gameState.GetFlag("gourmand_dead"))
        {
            SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Activate));
            _postCombatLighting.SetActiveRecursively(true);
            _preCombatLighting.SetActiveRecursively(false);
            foreach (FoldBehavior f in _foldOutCombat)
                f.gameObject.SetActiveRecursively(false);
            foreach (FoldBehavior fb in _dispenserFoldBehaviours)
                fb.gameObject.SetActiveRecursively(false);
            SetSpikes(_spikeSetOne, false);
            SetSpikes(_spikeSetTwo, false);

            Destroy(gameObject);
            Destroy(_floor.gameObject);
            Destroy(_dialog.gameObject);
            return;
        }

        _renderer = transform.Find("_Graphics/gourmand").renderer;

        if (MM.Get._gameState.GetFlag("gourmand_full"))
        {
            // A saved full state resumes with two orders already done, so the next mouth opening
            // goes into combat.
            _timesFed = 2;
        }

        _postCombatLighting.SetActiveRecursively(false);
        _preCombatLighting.SetActiveRecursively(true);

        Collider[] colliders = GetComponentsInChildren<Collider>();

        // Turns off collisions between every pair of the boss's own colliders. For n colliders
        // this makes n(n-1)/2 calls, for example 6 calls for 4 colliders.
        for (int i = 0; i < (colliders.Length - 1); i++)
        {
            for (int j = (i + 1); j < colliders.Length; j++)
            {
                Physics.IgnoreCollision(colliders[i], colliders[j]);
            }
        }

        CollisionBehavior[] gourmandCollisions = GetComponentsInChildren<CollisionBehavior>();

        foreach (CollisionBehavior cb in gourmandCollisions)
        {
            cb.RegisterListner(this);
            // Every part except the mouth absorbs beams and lasers. The mouth only reports touches
            // to OnTouch, which does the eating.
            if (cb._id != "mouth")
            {
                cb._onGrapeCollideCallback += OnGrapeCollide;
                cb._onLaserCollideCallback += OnLaserCollide;
                cb._collideWithGrape = true;
            }
        }


        foreach (GourmandDispenser gd in _dispensers)
            gd._gourmand = this;

		_inhaleSystems = _inhale.GetComponentsInChildren<ParticleSystem>();
		_inhaleEmitters = _inhale.GetComponentsInChildren<ParticleEmitter>();

        // With an empty order, crates eaten before the first RandomOrder are swallowed without
        // being checked.
        _currentOrder = new GourmandFoodCrate.Type[0];
        _laserField._gourmand = this;

        SetMouth(false);

        foreach (FoldBehavior f in _foldOutCombat)
            f.gameObject.SetActiveRecursively(false);

        SetSpikes(_spikeSetOne, false);
        SetSpikes(_spikeSetTwo, false);

        _animation = transform.Find("_Graphics").animation;
        // The idle loops loop, and the one-shot clips are set to stop, because Update moves the
        // redirect chain on only when nothing is playing.
        _animation["normal_idle_open_mouth"].wrapMode = WrapMode.Loop;
        _animation["angry_idle_open_mouth"].wrapMode = WrapMode.Loop;
        _animation["pull_levers"].wrapMode = WrapMode.Loop;
        _animation["open_mouth_beam"].wrapMode = WrapMode.Once;
        _animation["angry_close_mouth"].wrapMode = WrapMode.Once;
        _animation["chew"].wrapMode = WrapMode.Once;
        _animation["angry_chew_II"].wrapMode = WrapMode.Once;
        _animation["rumble"].wrapMode = WrapMode.Once;
        _animation["fall_through_floor"].wrapMode = WrapMode.ClampForever;

        _idleObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform);

        if (MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Hard)
        {
            foreach (ConveyorBelt cb in _conveyorBelts)
                cb._speed *= 1.25f;
        }
    }

    public bool OnGrapeCollide(GravityGrape gg)
    {
        // Only normal and burst beams are absorbed by the body. Returning false lets other grapes
        // go on as normal.
        if (gg._type == GravityGrape.Type.NormalBeam || gg._type == GravityGrape.Type.BurstBeam)
        {
            gg.RemoveOverTime();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Every laser grape that hits a non-mouth part is removed over time and reported as handled.
    /// </summary>
    public bool OnLaserCollide(LaserGrape lg)
    {
        lg.RemoveOverTime();
        return true;
    }

    private void SetAllScreens(bool active)
    {
        for (int i = 0; i < _screens.Length; i++)
        {
            SetScreen(i, active);
        }
    }
    private void SetScreen(int i, bool active)
    {
        _screens[i].material.color = active ? Color.white : _screenColor;
    }

    public void SpitCallback()
    {
		// Spawns the spit effect at _spitPos and gives its Debris particles the material for the
		// rejected crate's type.
		Transform temp = (Transform)Instantiate(_spit, _spitPos.position, _spitPos.rotation);
		ParticleRenderer pr = temp.Find("Debris").GetComponent<ParticleRenderer>();
		pr.material = _spitMats[_spitColor];
    }

    public void StompCallback()
    {
        MM.Get._audioManager.PlaySound(_kickSound, false, transform.position);
    }

    /// <summary>
    /// Opening the mouth branches on stage. At stage 0 or 1 it rolls a new order. From stage 2 it
    /// starts a 12-second laser attack and activates the bottom section; only at stage 2 do players
    /// turn their hats first, with the bottom delayed by 1.5 seconds. Closing only stops the
    /// inhale.
    /// </summary>
    private void SetMouth(bool open)
    {
        _mouthOpen = open;
        SetInhale(open);

        if (open)
        {
            if (_timesFed > 1)
            {
                Attack(GourmandLaserField.LaserRectangle.WASFED, 12f);
                if (_timesFed == 2)
                {
                    foreach (PlayerBase p in MM.Get._playerManager.GetPlayers())
                        p.TurnHat();

                    StartCoroutine(DelayCall(ActivateBottom, 1.5f));
                }
                else
                {
                    ActivateBottom();
                }
            }
            else
            {
                RandomOrder();
            }
        }
    }

	private IEnumerator DelayCall(BasicDelegate c, float delay)
	{
		yield return new WaitForSeconds(delay);
		c();
	}

	private void SetInhale(bool b)
	{
		foreach (ParticleSystem particle in _inhaleSystems)
		{
			particle.enableEmission = b;
		}

		foreach (ParticleEmitter emitter in _inhaleEmitters)
		{
			emitter.emit = b;
		}

		// The suck loop is released on close only up to stage 2. In every other case a loop is
		// started if none is playing, so from stage 3 on a close leaves it running.
		if (!b && _timesFed <= 2)
		{
			AudioObject.Release(ref _suckObject);
		}
		else if (!_suckObject)
		{
			_suckObject = MM.Get._audioManager.PlaySound(_suckSound, true, _mouth);
		}
	}

    private void SetSpikes(ConveyorBeltSpike[] spikes, bool active)
    {
        foreach (ConveyorBeltSpike cbs in spikes)
        {
            cbs.GetComponentInChildren<MeshRenderer>().enabled = active;
            cbs.GetComponentInChildren<Collider>().enabled = active;
            
            if (active)
            {
                cbs.GetComponent<FoldBehavior>().FoldOut();
                // Spike damage is held back for 1.5 seconds after the spikes fold out.
                cbs.DelayDamage(1.5f);
            }
            else cbs.GetComponent<FoldBehavior>().Fold();
        }
    }

    /// <summary>
    /// Folds the spikes at once but hides their objects only 0.5 seconds later; FoldLaser does the
    /// same with a 0.2-second wait.
    /// </summary>
    private IEnumerator FoldSpikes(ConveyorBeltSpike[] spikes)
    {
        foreach (ConveyorBeltSpike cbs in spikes)
        {
            cbs.GetComponent<FoldBehavior>().Fold();
        }

        yield return new WaitForSeconds(.5f);

        foreach (ConveyorBeltSpike cbs in spikes)
            cbs.gameObject.SetActiveRecursively(false);
    }

    public void FoldInLasers()
    {
        StartCoroutine(FoldLaser());
    }

    private IEnumerator FoldLaser()
    {
        foreach (FoldBehavior fb in _foldOutCombat) { fb.Fold(); }

        yield return new WaitForSeconds(.2f);

        foreach (FoldBehavior fb in _foldOutCombat) { fb.gameObject.SetActiveRecursively(false); }
    }

    private void SetDispenser(bool active)
    {
        foreach (FoldBehavior fb in _dispenserFoldBehaviours)
        {
            if (active)
            {
                fb.gameObject.SetActiveRecursively(true);
                fb.FoldOut();
                // DeactivateFolds switches off any active fold whose T is exactly 0, so a fold
                // that has just been shown is moved off 0 and is not hidden again in the same
                // Update.
                fb.SetT(0.01f);
                EnemyDispenser e = fb.gameObject.GetComponent<EnemyDispenser>();
                if (e)
                {
                    e.SpawnTimer = 1f;
                }
            }
            else
            {
                fb.Fold();
            }
        }
    }

    private void DeactivateFolds()
    {
        foreach (FoldBehavior fb in _dispenserFoldBehaviours)
        {
            if (fb.gameObject.active && fb.GetT() == 0f)
            {
                fb.gameObject.SetActiveRecursively(false);
            }
        }
    }

    private void ActivateBottomSwitch()
    {
        StartCoroutine(ActivationDelay());
    }

    /// <summary>
    /// Dismisses the dialog and marks the boss active right away. After 1.5 seconds it opens the
    /// mouth, plays the lean and starts the belts, but only at stage 0.
    /// </summary>
    private IEnumerator ActivationDelay()
    {
        _dialog.DeactivateObject();
        _active = true;

        yield return new WaitForSeconds(1.5f);
       

        if (_timesFed == 0)
        {
            SetMouth(true);
            CrossFadeWithRedirect("open_mouth", "normal_idle_open_mouth");
            MM.Get._audioManager.PlaySound(_leanSound, false, transform.position);
			EventAction ea = new EventAction(EventAction.EventActionType.Activate); 
			foreach (ConveyorBelt cb in _conveyorBelts)
				cb.OnActivateEvent(ea);
        }
    }

    public void OnActivateEvent(EventAction ea)
    {
        // An Activate event arms the boss, but only if its parent is not this object; at stage 0
        // it just plays the open-mouth idle.
        if (ea.eventType == EventAction.EventActionType.Activate && ea.parent != gameObject)
        {
            _active = true;
            if (_timesFed == 0)
            {
                _animation.CrossFade("normal_idle_open_mouth");
            }
        }
        // A Deactivate event from elsewhere while the mouth is open starts a 3-second laser
        // attack. Attack clears the order, then a fresh order is rolled, and the dispensers fold
        // away.
        if (ea.eventType == EventAction.EventActionType.Deactivate && ea.parent != gameObject && _mouthOpen)
        {
			Attack(GourmandLaserField.LaserRectangle.NORMAL, 3f);
            
			RandomOrder();
			SetDispenser(false);
        }
    }

	private void Attack(GourmandLaserField.LaserRectangle lr, float time)
	{
		foreach (FoldBehavior fb in _foldOutCombat)
		{
			fb.gameObject.SetActiveRecursively(true);
			fb.FoldOut();
		}

		// Clearing the order stops eaten crates from being checked and stops the spawn countdown
		// in Update.
		_currentOrder = new GourmandFoodCrate.Type[0];
		_laserField.Active = true;
		_laserField.SetRect(lr, time);
	}

    private void ActivateBottom()
    {
		EventAction ea = new EventAction(EventAction.EventActionType.Activate); 
        foreach (ConveyorBelt cb in _conveyorBelts)
            cb.OnActivateEvent(ea);

        _active = true;
        if (_timesFed > 1) { SetDispenser(true); }
        _bottomDispenser.TriggerEvent(ea);  
        SendMessage("TriggerEvent", ea);


		EventAction ea1 = new EventAction(EventAction.EventActionType.Toggle); 
		// Belts 2 and 3 are toggled only while their speed is above zero.
		if (_conveyorBelts[2]._speed > 0)
			_conveyorBelts[2].OnActivateEvent(ea1);
		if (_conveyorBelts[3]._speed > 0)
			_conveyorBelts[3].OnActivateEvent(ea1);

        // Stage 2 switches to the combat look and music and raises the first spike set; stage 3
        // adds the second set.
        if (_timesFed == 2)
        {
            _preCombatLighting.SetActiveRecursively(false);
            _postCombatLighting.SetActiveRecursively(true);
            _angryShake.Trigger();
            MM.Get._audioManager.PlayMusic(_bossMusic, _bossMusicLoop, 0, true);
            _renderer.material = _redMaterial;
            SetSpikes(_spikeSetOne, true);
        }
        else if (_timesFed == 3)
        {
            SetSpikes(_spikeSetTwo, true);
        }
    }

    public void SpawnGravityBeam(Vector3 pos)
    {
        // The beam is tilted 330 degrees about z and parented to the jaw, so it moves with the
        // jaw.
        GameObject beam = (GameObject)Instantiate(_beamPrefab, pos, Quaternion.Euler(0f, 0f, 330f));
        beam.transform.parent = _jaw;
        _gb = beam.GetComponent<GravityBeam>();
        
        MM.Get._audioManager.PlaySound(_angrySounds[Random.Range(0, _angrySounds.Length)], false, _mouth.position);
        MM.Get._audioManager.PlaySound(_mouthForceSound, false, _mouth.position);
        CrossFadeWithRedirect("open_mouth_beam", "angry_idle_open_mouth");
        SetMouth(true);
    }
    
    public void ResetFood()
    {
        _currentEaten = 0;
        SetAllScreens(false);
    }

    /// <summary>
    /// Uses dispensers 0 to 3 by index, so at least four are needed.
    /// </summary>
    public void SpawnAllFour()
    {
        for (int i = 0; i < 4; i++)
            _dispensers[i].Spawn(false);
     }

    private void SpawnRandomEnemies()
    {
        // Integer Random.Range leaves out its upper bound, so 0 to 2 dispensers spawn. For
        // example, amount 2 with picks 1 then 2 spawns dispenser 1, which leaves [0,2,3], and then
        // dispenser 3.
        int amount = Random.Range(0, 3);

        List<int> range = new List<int>();

        for (int i = 0; i < 4; i++)
            range.Add(i);

        for (int i = 0; i < amount; i++)
        {
            int rand = Random.Range(0, range.Count);
            _dispensers[range[rand]].Spawn(true);
            range.RemoveAt(rand);
        }
    }

    private void RemoveAll(FoldBehavior fb)
    {
        foreach (GourmandDispenser gd in _dispensers)
            gd.RemoveFold(fb);
    }

    public void FoldAll()
    {
        foreach (GourmandDispenser gd in _dispensers)
            gd.FoldAll();
    }

    private IEnumerator RandomWithDelay()
    {
        yield return new WaitForSeconds(2f);
        RandomOrder();
    }

    /// <summary>
    /// Draws three different types from the first four enum values without putting any back, and
    /// slot i scrolls to its pick after i*0.5 seconds. For example, picks 2, 0, 1 from [0,1,2,3]
    /// give the order 2, 0, 3, and type 1 is not asked for.
    /// </summary>
    private void RandomOrder()
    {
        MM.Get._audioManager.PlaySound(_slotSpinSound, false, _slots[0].transform.parent);
        SetAllScreens(false);
        _timer = 12f;
        _currentEaten = 0;
        _currentOrder = new GourmandFoodCrate.Type[3];

        List<GourmandFoodCrate.Type> list = new List<GourmandFoodCrate.Type>();
        for (int i = 0; i < 4; i++)
            list.Add((GourmandFoodCrate.Type)i);

        for (int i = 0; i < _currentOrder.Length; i++)
        {
            int selected = Random.Range(0, list.Count);
            _currentOrder[i] = list[selected];
            _slots[i].ScrollTo(list[selected], (float)(i * 0.5f));
            list.RemoveAt(selected);
        }
    }

	private IEnumerator DelaySendMessage()
	{
		yield return new WaitForSeconds(5.0f);
		SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Activate));
	}

    /// <summary>
    /// Stops music and loops, folds the spikes and lasers, and stops the belts. Five seconds later
    /// it fires the event connections, and it saves the dead flag so the next Start restores the
    /// end state.
    /// </summary>
    private void Death()
    {
        MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music);
        _deathShake.Trigger();
        _floor.Release();
		AudioObject.Release(ref _suckObject);
		AudioObject.Release(ref _idleObject);

		Destroy(_dialog.gameObject);
        
        StartCoroutine(FoldSpikes(_spikeSetOne));
        StartCoroutine(FoldSpikes(_spikeSetTwo));

        FoldInLasers();

        EventAction ea = new EventAction(EventAction.EventActionType.Deactivate);
        foreach (ConveyorBelt cb in _conveyorBelts)
            cb.OnActivateEvent(ea);


		StartCoroutine(DelaySendMessage());

        MM.Get._gameState.SetFlag("gourmand_dead", true);
		MM.Get._gameState.SetCheckPoint (_checkPoint.position, 1f);
    }

    public override void Update()
    {
		DeactivateFolds();

		// The queued clip runs only after the current clip has stopped. A looping idle never
		// stops, so once the chain reaches one, it falls into the final else branch and the
		// redirect is cleared.
		if (_animationRedirect != string.Empty && !_animation.isPlaying)
		{
			// Reaching an open-mouth idle turns the inhale back on; CrossfadeDelay turned it off
			// for the chew.
			if (_animationRedirect == "normal_idle_open_mouth" || _animationRedirect == "angry_idle_open_mouth")
			{
				SetInhale(true);
			}
			_animation.CrossFade(_animationRedirect);
			// A rumble comes after a completed order, so this branch carries out the effects of
			// the new stage.
			if (_animationRedirect == "rumble" || _animationRedirect == "angry_rumble")
			{
				if (_animationRedirect == "rumble")
					MM.Get._audioManager.PlaySound(_comaSounds[Random.Range(0, _comaSounds.Length)], false, _mouth.position);
				if (_timesFed < 4)
				{
					_floor.Release();
					AudioObject.Release(ref _idleObject);
					if (_timesFed == 2)
						_dialog.ActivateObject();
					else if (_timesFed > 2)
					{
						SetMouth(false);
					}
					// At stage 2, TurnOff has already cleared _active, so stage 2 goes to the calm
					// dialog idle. Stage 1 reopens the mouth, and stage 3 goes to the angry dialog
					// idle.
					if (!_active)
					{
						_animationRedirect = "normal_idle_dialog";
					}
					else
					{
						_animationRedirect = _timesFed <= 2 ? "open_mouth" : "angry_idle_dialog";
					}
				}
				else
				{
					_animationRedirect = "fall_through_floor";
				}
			}
			else
			{
				// Death runs in the same frame the fall clip starts, not when that clip ends.
				if (_animationRedirect == "fall_through_floor")
				{
					Death();
					return;
				}
				else if (_animationRedirect == "spit")
				{
					_animationRedirect = "normal_idle_open_mouth";
					MM.Get._audioManager.PlaySound(_spitSounds[Random.Range(0, _spitSounds.Length)], false, _mouth.position);
				}
				else if (_animationRedirect == "angry_close_mouth")
				{
					_animationRedirect = "angry_idle_dialog";
					MM.Get._audioManager.PlaySound(_mouthCloseSound, false, _mouth.position);
				}
				else if (_animationRedirect == "open_mouth")
				{
					_animationRedirect = "normal_idle_open_mouth";
					MM.Get._audioManager.PlaySound(_leanSound, false, transform.position);
					MM.Get._audioManager.PlaySound(_comaSounds[Random.Range(0, _comaSounds.Length)], false, _mouth.position);
				}
				else if (_animationRedirect == "angry_idle_dialog")
				{
					SetMouth(false);
					_animationRedirect = string.Empty;
				}
				else
				{
					_animationRedirect = string.Empty;
				}
			}
		}

		//Delta time
		var dt = PidTimer._deltaTime;

		// The countdown runs only while the mouth is open with an order. For example, 12 seconds
		// after RandomOrder with the order unfinished, SpawnAllFour runs once; the timer then
		// keeps falling below 0 until the next RandomOrder resets it.
		if (_timer > 0f && _mouthOpen && _currentOrder.Length > 0)
		{
			_timer -= dt;
			if (_timer <= 0f)
			{
				SpawnAllFour();
			}
		}
		else if (_mouthOpen)
			_timer -= dt;

		if (_gb)
		{
			_gb.transform.eulerAngles = new Vector3(0f, 0f, _gb.transform.eulerAngles.z);
			_gb.transform.position = new Vector3(_gb.transform.position.x, _gb.transform.position.y, 0f);
		}

    }

    #region ICollisionBehaviour Members

    public CollisionBehavior.Type _type
    {
        get { return CollisionBehavior.Type.noType; }
    }

	/// <summary>
	/// Ends the calm phase at stage 2: closes the mouth, saves the full flag so a reload resumes
	/// here, stops the belts and sets a checkpoint.
	/// </summary>
	private void TurnOff()
	{
		SetMouth(false);
		_active = false;
		MM.Get._gameState.SetFlag("gourmand_full", true);
		EventAction ea = new EventAction(EventAction.EventActionType.Deactivate);
		foreach (ConveyorBelt cb in _conveyorBelts)
			cb.OnActivateEvent(ea);
		MM.Get._gameState.SetCheckPoint (_checkPoint.position, 1f);
	}

	/// <summary>
	/// Lights order slot i's screen with its fed sound, delayed to match the chew.
	/// </summary>
	private IEnumerator LightUpWithDelay(float delay, int i)
	{
		yield return new WaitForSeconds(delay);
		MM.Get._audioManager.PlaySound(_fedSounds[i], false, _mouth.position);
		SetScreen(i, true);
	}

	/// <summary>
	/// Stops the inhale and starts the chew after the delay, then queues the follow-up clip.
	/// </summary>
	private IEnumerator CrossfadeDelay(string first, string second, float delay)
	{
		yield return new WaitForSeconds(delay);
		SetInhale(false);
		CrossFadeWithRedirect(first, second);
	}

	private void CrossFadeWithRedirect(string first, string second)
	{
		_animation.CrossFade(first);
		_animationRedirect = second;
	}

    /// <summary>
    /// Pulls a swallowed enemy into the mouth with its own logic turned off, then kills it. The
    /// step rate grows from 0.2 to 6 per second as progress rises, so the pull starts slowly: 0.2
    /// per second at 0, 3.1 per second at 0.5. The loop stops early if the enemy's transform is
    /// destroyed.
    /// </summary>
    private IEnumerator EatEnemy(EnemyBase eb, Vector3 endPos)
    {
        eb.enabled = false;
        eb._despawnEffect = null;

        Transform t = eb.transform;
        Vector3 startPos = t.position;
        Vector3 randomRot = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));


        float timer = 0f;
        while (timer < 1f && t != null)
        {
            timer = Mathf.Min(timer + PidTimer._deltaTime * Mathf.Lerp(.2f, 6f, timer), 1f);
            // Every position field the enemy keeps is set to the same value, so its logic and its
            // bounding box match where it is drawn.
            t.position = eb._aabb._position = eb._position = eb._newPosition = Vector3.Lerp(startPos, _mouth.position, timer);
            // The enemy spins about a random axis, faster as it nears the mouth.
            t.Rotate(randomRot * timer * 3600f * PidTimer._deltaTime);
            yield return 0;
        }

        if (t != null)  
            eb.Kill();
    }
	#endregion

	public override void OnDestroy()
	{
		base.OnDestroy ();
		AudioObject.Release (ref _idleObject);
	}

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {

        // Only touches that are entering the mouth collider count; touches on the body parts are
        // handled by the grape and laser callbacks.
        if (args._collisionType == CollisionBehavior.CollisionType.enter && args._myCollisionBehavior._id == "mouth")
        {
            if (icb is GourmandFoodCrate)
            {
                GourmandFoodCrate gfc = icb as GourmandFoodCrate;
                // A crate that is already being eaten is ignored, so one crate cannot be counted
                // twice.
                if (!gfc.BeingEaten)
                {
                    if (_timesFed <= 2)
                    {
                        MM.Get._audioManager.PlaySound(_chewSounds[Random.Range(0, _chewSounds.Length)], false, _mouth.position);
                    }
                    else
                    {
                        MM.Get._audioManager.PlaySound(_angrySounds[Random.Range(0, _angrySounds.Length)], false, _mouth.position);
                    }
                    
                    gfc.Eat(_mouth);
                    // The eaten crate is removed from every dispenser's fold list.
                    RemoveAll(gfc.GetComponent<FoldBehavior>());



                    // A crate that reaches the mouth while the order is cleared is eaten without
                    // being checked against any order.
                    if (_currentOrder.Length == 0)
                        return;
                    // Crates must come in the order's sequence. With the order 2, 0, 3, a type 0
                    // crate eaten first is rejected even though it appears later in the order.
                    if (gfc._foodType == _currentOrder[_currentEaten])
                    {
                        if (_currentEaten == _currentOrder.Length - 1)
                        {
                            FoldAll();
                            StartCoroutine(CrossfadeDelay(_timesFed >= 2 ? "angry_chew_II" : "chew", _timesFed >= 2 ? "angry_rumble" : "rumble", 0.5f));
                            StartCoroutine(LightUpWithDelay(0.5f, _currentEaten));

                            // Stage 1 rolls a new order after 2 seconds. Stage 2 turns the boss
                            // off and clears the order. Stages 3 and 4 get nothing here, because
                            // their orders come from deactivate events.
                            _timesFed++;
                            if (_timesFed == 2)
                            {
								TurnOff();
								_currentOrder = new GourmandFoodCrate.Type[0];
                            }

                            else if (_timesFed < 2)
                            {
                                StartCoroutine(RandomWithDelay());
                            }
                        }
                        else
                        {
                            _currentEaten++;
                            StartCoroutine(CrossfadeDelay(_timesFed >= 2 ? "angry_chew_II" : "chew", _timesFed < 2 ? "normal_idle_open_mouth" : "angry_idle_open_mouth", 0.5f));
                            // _currentEaten has just been raised, so the slot just matched is
                            // _currentEaten - 1.
                            StartCoroutine(LightUpWithDelay(0.5f, _currentEaten - 1));
                        }

                    }
                    else
                    {
                        MM.Get._audioManager.PlaySound(_failedFedSound, false, _mouth.position);
                        // The food type is used as an index into _spitMats for SpitCallback.
                        _spitColor = (int)gfc._foodType;
						StartCoroutine(CrossfadeDelay(_timesFed >= 2 ? "angry_chew_II" : "chew", _timesFed >= 2 ? "angry_close_mouth" : "spit", 0.5f));
						FoldAll();
                        // Only the calm stages reroll after a miss. In the angry stages the
                        // close-mouth chain ends in SetMouth(false) instead.
                        if (_timesFed <= 1)
                        {
                            StartCoroutine(RandomWithDelay());
                        }
                        
                    }

                }
            }
            else if (icb is EnemyBase)
            {
                StartCoroutine(EatEnemy(icb as EnemyBase, _mouth.position));
            }
        }

    }

	#region IInstanceReferencee Members

	/// <summary>
	/// Replaces each listed scene reference with what ActivationControl returns for it.
	/// </summary>
	public void ResolveReferences()
	{
		_angryShake = ActivationControl.ResolveReference<CameraModifier>(_angryShake);
		_deathShake = ActivationControl.ResolveReference<CameraModifier>(_deathShake);
		_foldOutCombat = ActivationControl.ResolveReferences<FoldBehavior>(_foldOutCombat);
		_spikeSetOne = ActivationControl.ResolveReferences<ConveyorBeltSpike>(_spikeSetOne);
		_spikeSetTwo = ActivationControl.ResolveReferences<ConveyorBeltSpike>(_spikeSetTwo);
		_conveyorBelts = ActivationControl.ResolveReferences<ConveyorBelt>(_conveyorBelts);
		_dispenserFoldBehaviours = ActivationControl.ResolveReferences<FoldBehavior>(_dispenserFoldBehaviours);
		_dispensers = ActivationControl.ResolveReferences<GourmandDispenser>(_dispensers);
		_bottomDispenser = ActivationControl.ResolveReference<EventScript>(_bottomDispenser);
		_laserField = ActivationControl.ResolveReference<GourmandLaserField>(_laserField);
		_dialog = ActivationControl.ResolveReference<DialogController>(_dialog);
		_floor = ActivationControl.ResolveReference<GourmandFloor>(_floor);
		_slots = ActivationControl.ResolveReferences<SlotWheel>(_slots);
	}

	#endregion

	/// <summary>
	/// Parameterless callback run by DelayCall.
	/// </summary>
	private delegate void BasicDelegate();
}
