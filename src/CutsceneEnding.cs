/*
 * Runs the ending when a player first touches this collision volume. OnTouch stops the platform,
 * swaps camera modifiers, fades audio and the black hole, and parks every player disabled at
 * _playerPositions. It also unlocks trophies and starts two coroutines. DelayedTeleport revives
 * the players and re-places those still enabled after half a second. LoadingDelay starts the
 * credits music and image sequence after 9 seconds, then pushes the credits menu once the image
 * controller is destroyed. LateUpdate keeps ambient effects muted after the trigger.
 */
using System;
using UnityEngine;
using System.Collections;

public class CutsceneEnding : CollisionBehavior, ICollisionBehaviour, IInstanceReferencee
{
    public Animation _animation;
    public Transform[] _playerPositions;
    public CameraModifier _mod, _oldMod;
    public ImageController _imageController;
    public MovingPlatform _movingPlatform;
    public GameObject _effects;
    public BlackHoleController _blackHole;
    public GameObject _deathVolume;
    public AudioClip _creditMusic;
    public AudioClip _creditMusicLoop;
    public AudioClip _landingSound;
    bool _executed = false;
    /// <summary>
    /// A one-element array, because SetCategoryVolumes takes a list of categories.
    /// </summary>
    private AudioType.Category[] _categories = { AudioType.Category.AmbientEffect };
    
    public override void Start()
    {
        RegisterListner(this);
        _effects.SetActiveRecursively(true);
        // The hard unlock is set when the scene starts, before any player reaches the trigger.
        if (!MM.Get._userManager.HardUnlocked)
        {
            GameManager.SetHardUnlock(true);
        }
    }
    
    private IEnumerator LoadingDelay()
    {
        // Nine seconds matches the ambience fade length set in OnTouch.
        yield return new WaitForSeconds(9f);
        MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience);
        MM.Get._audioManager.PlayMusic(_creditMusic, _creditMusicLoop, 0, true);
        _imageController._ending = true;
        _imageController._active = true;
        foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers())
        {
            pb.GetInput().SetAllInputDisabled(false);
        }

	    // Unity's overloaded equality makes a destroyed controller compare equal to null, so this
	    // loop lasts until the image sequence destroys itself.
	    while (_imageController != null)
	    {
		    yield return 0;
	    }

	    // ShowStatistics is passed as the callback used with the credits menu.
	    MM.Get._menuManager.PushMenu(new CreditsMenu(0, new RollingCreditsMenu()), ShowStatistics);
    }

    private static void ShowStatistics(MenuBase mb)
    {
	    MM.Get._gameManager.ShowStatistics();
    }
    
    public override void LateUpdate()
    {
        
        if (PidTimer._isPaused)
            return;
		if(_executed)
		{
        	MM.Get._audioManager.SetCategoryVolumes(_categories,0);
		}
        // While the image controller is exiting, the dialog image background is held at 1 every
        // frame.
        if (_imageController == null || !_imageController.Exiting) return;
        MM.Get._dialogManager.ImageBG = 1f;
    }
    
    /// <summary>
    /// Repeats OnTouch's placement after ReviveAllPlayers. Only players whose component is enabled
    /// at this point are placed; those still disabled from OnTouch are skipped.
    /// </summary>
    private IEnumerator DelayedTeleport()
    {
        yield return new WaitForSeconds(0.5f);
        MM.Get._playerManager.ReviveAllPlayers();
        PlayerBase[] p = MM.Get._playerManager.GetPlayers().ToArray();
        for (int i = 0; i < p.Length; ++i)
        {
            if(p[i].enabled){
                p[i]._fold.ForceFoldOut();
                p[i].transform.parent = transform.parent;
                // Index i is shared with the player list, so _playerPositions needs at least as
                // many entries as there are players.
                p[i].transform.position = _playerPositions[i].position;
                p[i].transform.eulerAngles = _playerPositions[i].eulerAngles;
                p[i]._speed = Vector2.zero;
                p[i].GetInput().SetAllInputDisabled(true);
                p[i]._collide = false;
                p[i].SetCanTakeDamage(false);
                p[i]._animation.Play("1drama_idle_loop");
                p[i].enabled = false;
            }
        }
    }

    #region ICollisionBehaviour implementation

    public Type _type
    {
        get
        {
            return Type.noType;
        }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionArgs args)
    {
        // _executed makes the trigger fire once; it also turns on the ambient-effect muting in
        // LateUpdate.
        if(_executed) return;
        if (icb._type == Type.player)
        {
            _executed = true;
            _movingPlatform.enabled = false;
            _animation.Play();
            _oldMod.Deactivate();
            _mod.Trigger();
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music,0.1f);
			// Music cuts almost at once, while ambience fades over 9 seconds to line up with
			// LoadingDelay.
			MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, 9f);
            MM.Get._audioManager.PlaySound(_landingSound, false, transform);
            MM.Get._enemyManager.ResetMusicBoxes();
            _blackHole.FadeOut(20f);
            _blackHole._active = false;
            _deathVolume.active = false;
            _effects.SetActiveRecursively(true);
            PlayerBase[] p = MM.Get._playerManager.GetPlayers().ToArray();
           
            for (int i = 0; i < p.Length; ++i)
            {
                p[i].transform.parent = transform.parent;
                p[i].transform.position = _playerPositions[i].position;
                p[i].transform.eulerAngles = _playerPositions[i].eulerAngles;
                p[i]._speed = Vector2.zero;
                p[i].GetInput().SetAllInputDisabled(true);
                p[i]._collide = false;
                p[i].SetCanTakeDamage(false);
                p[i]._animation.Play("1drama_idle_loop");
                p[i].enabled = false;
            }

            StartCoroutine(LoadingDelay());
            StartCoroutine(DelayedTeleport());

            //unlocking.
            MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.GOODBYE_LITTLE_GUEST);
			MM.Get._userManager.UnlockHard();
            // BAG_LADY requires the souvenir statistic to reach at least 12.
            if (MM.Get._gameManager.GetStatistic(GameManager.Statistic.SOUVENIRS_FOUND) >= 12)
            {
                MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.BAG_LADY);
            }
            if (MM.Get._gameManager.HardRewardEnabled)
            {
                MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.YOU_CALL_THIS_A_CHALLENGE);
            }
        }
    }

    #endregion


    #region IInstanceReferencee implementation

    /// <summary>
    /// Only these five fields go through ActivationControl.ResolveReference; _mod, _effects,
    /// _deathVolume and the others are left as assigned.
    /// </summary>
    public void ResolveReferences()
    {
        _animation = ActivationControl.ResolveReference(_animation);
        _oldMod = ActivationControl.ResolveReference(_oldMod);
        _movingPlatform = ActivationControl.ResolveReference(_movingPlatform);
        _blackHole = ActivationControl.ResolveReference(_blackHole);
        _imageController = ActivationControl.ResolveReference(_imageController);
    }

    #endregion

}
