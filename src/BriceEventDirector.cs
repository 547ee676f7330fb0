/*
 * Runs the Brice encounter. Start locks every player's input, HUD, teleport and super idle, and
 * hides Brice, then takes one of three paths. If the brice_defeated flag is set, players get
 * control back, the key is given and Brice is removed. If spokenToBriceMasterPlan is set, it skips
 * straight to the fight. Otherwise Update waits for a player to drop below _introductionTriggerY.
 * OnBriceDied saves the defeat, activates the post-fight camera and shows BriceDefeated after a
 * delay; OnReadyToProgress deactivates the after-defeat camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BriceEventDirector : MonoBehaviour, IInstanceReferencee
{
    public bool _jumpToFight = false;
    public bool _debugTakeOneHit = false;
    public Brice _brice;
    public BriceDefeated _briceDefeated;
    public CameraModifier _cameraModifierAfterDefeat;
    public CameraModifier _cameraModifierFight;
    public CameraModifier _cameraModifierCave;
    public CameraModifier _cameraModifierPostFight;
    public CheckPointVolume _checkPoint;
    public MovingPlatform _platform;
    public AudioClip _audioEnter;
    public float _timeToWaitBeforeCrawlUp = 5.0f;

    public float _introductionTriggerY;
    private bool _hasStarted;

    public void ResolveReferences()
    {
        _brice = ActivationControl.ResolveReference<Brice>(_brice);
        _briceDefeated = ActivationControl.ResolveReference<BriceDefeated>(_briceDefeated);
        _cameraModifierAfterDefeat = ActivationControl.ResolveReference<CameraModifier>(_cameraModifierAfterDefeat);
        _cameraModifierFight = ActivationControl.ResolveReference<CameraModifier>(_cameraModifierFight);
        _cameraModifierPostFight = ActivationControl.ResolveReference<CameraModifier>(_cameraModifierPostFight);
        _cameraModifierCave = ActivationControl.ResolveReference<CameraModifier>(_cameraModifierCave);
        _checkPoint = ActivationControl.ResolveReference<CheckPointVolume>(_checkPoint);
        _platform = ActivationControl.ResolveReference<MovingPlatform>(_platform);
    }

    public void Start()
    {
        // Inspector values are overwritten here, so only the saved flag can enable skipping.
        _jumpToFight = false;
        _debugTakeOneHit = false;
        // Brice stays inactive until Begin.
        _brice.gameObject.SetActiveRecursively(false);

        foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
        {
            player._canSuperIdle = false;
            player.GetInput().SetAllInputDisabled(true);
            player._hud.SetVisible(false);
            MM.Get._playerManager.SetTeleport(player, false);
        }

        if ( MM.Get._gameState.GetFlag("spokenToBriceMasterPlan") )
        {
            _jumpToFight = true;
        }

        // The checkpoint and fight cameras start disabled; OnBriceDied enables the post-fight
        // camera.
        _checkPoint.gameObject.SetActiveRecursively(false);
        _cameraModifierFight.gameObject.SetActiveRecursively(false);
        _cameraModifierPostFight.gameObject.SetActiveRecursively(false);

        // For a save where Brice is already beaten, players get control back, the key is given at
        // once and Brice is removed.
        if ( MM.Get._gameState.GetFlag("brice_defeated") )
        {
            _hasStarted = true;

            foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
            {
                player._canSuperIdle = true;
                player.GetInput().SetAllInputDisabled(false);
                player._hud.SetVisible(true);
                MM.Get._playerManager.SetTeleport(player, true);
            }

            _briceDefeated.GiveKey();
            Destroy(_brice.gameObject);
        }
        else if (_jumpToFight)
        {
            Begin(true);
            // The platform is snapped to its control point and only its MovingPlatform component
            // is destroyed, so it stops moving.
            _platform.gameObject.transform.position = _platform.transform.FindChild("controlpoint").position;
            Destroy(_platform);
            // The cave camera change applies instantly when skipping.
            _cameraModifierCave._cameraMutatorStatic._fadeInTime = 0;
        }
    }

    private void Begin(bool skipToFight)
    {
        if (!skipToFight)
        {
            MM.Get._audioManager.PlaySound(_audioEnter, false, _brice.transform);
        }

        _hasStarted = true;
        _brice.gameObject.SetActiveRecursively(true);
        _brice._skipToFight = skipToFight;
    }

    public void Update()
    {
        // Any single player below the trigger height starts the intro, and only once, because
        // Begin sets _hasStarted.
        if (!_hasStarted)
        {
            foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
            {
                if (player._aabb._position.y < _introductionTriggerY)
                {
                    Begin(false);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Setting _hasStarted keeps Update from retriggering the intro, and the saved flag makes later
    /// loads take the defeated path in Start.
    /// </summary>
    public void OnBriceDied()
    {
        if ( _brice )
        {
            Destroy(_brice.gameObject);
        }

        _hasStarted = true;
        MM.Get._gameState.SetFlag("brice_defeated", true);
        StartCoroutine(StartBriceDefeated());
        _cameraModifierPostFight.gameObject.SetActiveRecursively(true);
        _cameraModifierPostFight.Activate();
    }

    private IEnumerator StartBriceDefeated()
    {
        // BriceDefeated appears _timeToWaitBeforeCrawlUp seconds after death, 5 by default.
        yield return new WaitForSeconds(_timeToWaitBeforeCrawlUp);
        _briceDefeated.Begin();
    }

    /// <summary>
    /// Called from BriceDefeated.GiveKey.
    /// </summary>
    public void OnReadyToProgress()
    {
        _cameraModifierAfterDefeat.Deactivate();
    }

    public void OnDrawGizmosSelected()
    {
        // Draws the intro trigger height as a wide horizontal line.
        Gizmos.DrawLine(new Vector3(-999, _introductionTriggerY, 0), new Vector3(999, _introductionTriggerY, 0));
    }
}
