/*
 * Runs the cave chest cutscene, restoring its finished state on reload from a save flag keyed by
 * this object's SaveObjectScript ID. OnInteract fires the zoom-in and blocks super idle, and
 * OnChestOpened starts a 4-second burst countdown, swaps lighting and shakes the camera. When
 * Update runs that countdown out, it flashes white, teleports and locks the players, saves the
 * flags and grants the gravity beam. It then starts Bice, which waits for the landing and the
 * white fade before the hand animation and dialog. FinishCutscene runs Bice2, which gives control
 * back.
 */
using UnityEngine;
using System.Collections;

public class CutsceneCave : MonoBehaviour
{
    public InteractableChest _chest;
    public GameObject _lightingDark;
    public GameObject _lightingNormal;
    public GameObject _chestBeam;
    public GameObject _burstEffect;
    public GameObject _pickupContainer;
    public DialogController _dialog;
	public CameraModifier _cameraModifierZoomIn;
	public CameraModifier _cameraModifierZoomOut;
	public CameraModifier _cameraModifierShake;
    float _burstTimer;
    bool _fadeOutBurst;
    float _fadeOutBurstTimer;
    bool _fadeInBeam;
    float _fadeInBeamTimer;
    float _fade;
    // Use this for initialization
    public void Start ()
    {
        // This flag is set at the end of the burst in Update, so a completed cutscene reloads
        // straight into the lit, opened-chest state.
        if(MM.Get._gameState.GetFlag(GetComponent<SaveObjectScript>().GetID()))
        {
            _lightingDark.SetActiveRecursively(false);
            _lightingNormal.SetActiveRecursively(true);
            _pickupContainer.SetActiveRecursively(true);
            _cameraModifierZoomIn.gameObject.SetActiveRecursively(false);
            _chest.SetOpen();
        }
        else
        {
            _lightingDark.SetActiveRecursively(true);
            _lightingNormal.SetActiveRecursively(false);
            _pickupContainer.SetActiveRecursively(false);
            // The zoom-in modifier is live only while the cutscene is unplayed; OnInteract fires
            // it once and then disables it.
            _cameraModifierZoomIn.gameObject.SetActiveRecursively(true); 
        }
        _burstEffect.SetActiveRecursively(false);
        _chestBeam.SetActiveRecursively(false);
        // A negative value keeps Update's burst branch idle until OnChestOpened sets it to 4.
        _burstTimer = -1f;
        _fadeOutBurst = false;
        _fadeOutBurstTimer = 0f;
        _fadeInBeam = false;
        _fadeInBeamTimer = 0f;
        _fade = 0f;
	}
    /// <summary>
    /// Started when the burst ends, after player 0 has been teleported. It adds the look_at_hands
    /// clip, borrowed from the chest's Animation, to the player on layer 1 at 0.75 speed, but does
    /// not play it; PlayHandAnim does that.
    /// </summary>
    IEnumerator Bice()
    {
        PlayerBase p = MM.Get._playerManager.GetPlayer(0);
        // Loops until the player reports a vertical collision above float.Epsilon, i.e. has landed
        // after the teleport.
        while(p._collision.GetVerticalCollision() <= float.Epsilon)
        {
            yield return null;
        }
        // _fade starts at 2 and drops by 0.5 per second in Update, so this wait lasts about 4
        // seconds.
        while(_fade > 0f)
        {
            yield return null;
        }
        
        p.AnimateGlowyHands();
        yield return new WaitForSeconds(1f);
        p._animation.AddClip(_chest.animation.GetClip("look_at_hands"), "look_at_hands");
        p._animation["look_at_hands"].wrapMode = WrapMode.Once;
        p._animation["look_at_hands"].layer = 1;
        p._animation["look_at_hands"].speed = 0.75f;
        yield return new WaitForSeconds(0.1f);
        _dialog.Interact(p);
    }
    /// <summary>
    /// Waits 1 second so the clip has started, then waits while it plays, and 1 more second before
    /// removing it. It then undoes the input lock, hidden HUD and blocked super idle set in Update
    /// and OnInteract.
    /// </summary>
    IEnumerator Bice2()
    {
        PlayerBase p = MM.Get._playerManager.GetPlayer(0);
        yield return new WaitForSeconds(1f);
        while (p._animation.IsPlaying("look_at_hands"))
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        p._animation.Stop("look_at_hands");
        p._animation.RemoveClip("look_at_hands");
        foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
        {
            pb.GetInput().SetAllInputDisabled(false);
            pb._hud.SetVisible(true);
            pb._canSuperIdle = true;
        }
    }
    /// <summary>
    /// Depends on the look_at_hands clip having already been added to player 0 by Bice.
    /// </summary>
    public void PlayHandAnim()
    {
        PlayerBase p = MM.Get._playerManager.GetPlayer(0);
        p.blendInAnimPlusRedirect("look_at_hands", "temp_idle", 0, 0);
        
    }
    public void FinishCutscene()
    {
        StartCoroutine(Bice2());
    }

    // Update is called once per frame
    public void Update ()
    {
        // While paused, every timer and fade below is frozen.
        if(PidTimer._isPaused)
            return;
        float deltaTime = PidTimer._deltaTime;
        if (_burstTimer > 0f)
        {
            _burstTimer -= deltaTime;
            MM.Get._fade._flashColor = Color.white;
            // The flash stays at 0 until the last 0.05 seconds, then ramps up. For example, a
            // timer of 4 gives 1 − 80, clamped to 0; a timer of 0.025 gives 0.5; at 0 it gives 1.
            MM.Get._fade.Flash = Mathf.Clamp01(1f - _burstTimer/0.05f);
            if (_burstTimer <= 0f)
            {
                _chest.Exit();
                // In co-op, player 0 is placed one unit left of the chest instead of on it.
                MM.Get._playerManager.GetPlayer(0).Teleport(
                    (MM.Get._gameManager.IsCoop()) ? _chest.transform.position - Vector3.right : _chest.transform.position, 1, true);
                foreach (PlayerBase p in MM.Get._playerManager.GetPlayers())
                {
                    p.PlayAnim("idle");
                    p.GetInput().SetAllInputDisabled(true);
                    p._hud.SetVisible(false);
                }
                MM.Get._gameState.SetFlag("gravityBeam",true);
                MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(),true);
                // The item is granted to both slots, 0 and 1, whether or not the game is co-op.
                MM.Get._gameState.AcquireItem(0, BackpackItem.Type.GravityBeam, 1);
                MM.Get._gameState.AcquireItem(1, BackpackItem.Type.GravityBeam, 1);
                _burstEffect.SetActiveRecursively(false);
                // From here the block below drives Flash instead, counting it down from 2 at 0.5
                // per second; Bice waits on it reaching 0.
                _fade = 2f;
                _pickupContainer.SetActiveRecursively(true);
                StartCoroutine(Bice());
                
                // Emitters are switched off separately, even though the burst object was
                // deactivated above.
                ParticleEmitter[] particles = _burstEffect.GetComponentsInChildren<ParticleEmitter>();
                foreach(ParticleEmitter emitter in particles)
                {
                    emitter.emit = false;
                }
            }
        }
        if(_fade > 0f)
        {
            _fade = Mathf.Max(0f, _fade - (deltaTime * 0.5f));
            MM.Get._fade._flashColor = Color.white;
            MM.Get._fade.Flash = _fade;
        }
        if(_fadeOutBurst)
        {
            _fadeOutBurstTimer = Mathf.Clamp01(_fadeOutBurstTimer + deltaTime * 2f);
            if(_fadeOutBurstTimer >= 1f)
            {
                _burstEffect.SetActiveRecursively(false);
                _fadeOutBurst = false;
            }
            _burstEffect.transform.FindChild("chestBurst1").GetComponent<MeshRenderer>().material.SetFloat("_AlphaMaster",1f - _fadeOutBurstTimer);
            _burstEffect.transform.FindChild("chestBurst2").GetComponent<MeshRenderer>().material.SetFloat("_AlphaMaster",1f - _fadeOutBurstTimer);
            _burstEffect.transform.FindChild("chestBurst3").GetComponent<MeshRenderer>().material.SetFloat("_AlphaMaster",1f - _fadeOutBurstTimer);
            _burstEffect.transform.FindChild("Fog1").GetComponent<MeshRenderer>().material.SetFloat("_AlphaMaster", 1f - _fadeOutBurstTimer);
            _burstEffect.transform.FindChild("Planes/plane1").transform.localPosition += Vector3.down * deltaTime * 3f;
            _burstEffect.transform.FindChild("Planes/plane2").transform.localPosition += Vector3.down * deltaTime * 3f;
        }
        if(_fadeInBeam)
        {
            _fadeInBeamTimer = Mathf.Clamp01(_fadeInBeamTimer + deltaTime * 0.5f);
            if(_fadeInBeamTimer >= 1f)
            {
               
                _fadeInBeam = false;
               
            }
        }
	}
	public void OnInteract(PlayerBase pb)
	{
		_cameraModifierZoomIn.OnActivateEvent(new EventAction(EventAction.EventActionType.Activate));
		_cameraModifierZoomIn.gameObject.SetActiveRecursively(false);
		foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
		{
			p._canSuperIdle = false;
		}
	}
    /// <summary>
    /// Starts the 4-second countdown that Update turns into the flash and reward. The zoom-out
    /// modifier is optional, but the shake modifier must be assigned.
    /// </summary>
    public void OnChestOpened()
    {
        _burstTimer = 4f;
        _burstEffect.SetActiveRecursively(true);
        _lightingDark.SetActiveRecursively(false);
        _lightingNormal.SetActiveRecursively(true);
		if(_cameraModifierZoomOut != null)
		{
			_cameraModifierZoomOut.OnActivateEvent(new EventAction(EventAction.EventActionType.Activate));
		}
		_cameraModifierShake.Trigger();
    }
}
