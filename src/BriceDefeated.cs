/*
 * Shows the defeated Brice after the fight. It starts fully inactive, and Begin wakes the object
 * with its graphics still hidden. Update then waits for a player within _triggerRadius before
 * playing the climb animation and ambience, and enables the dialog once the climb finishes.
 * GiveKey runs once: it drops the key, notifies the director and starts FoldAway, which stops
 * Update through _isFolding, folds the model away and destroys the object.
 */
using System.Collections;
using UnityEngine;

public class BriceDefeated : EntityBase, IInstanceReferencee
{
    public float _triggerRadius = 8;
    public BriceEventDirector _director;
    public GameObject _keyPrefab;
    public KeyHole _keyHole;
    public DialogController _dialog;
    public Vector3 _dropKeyPosition;
    public GameObject[] _smokeAndEffects;
    private FoldBehavior _fold;
    private Transform _graphics;
    private bool _isActive;
    private bool _givenKey;
    private bool _isFolding;

    public AudioClip _audioClimb;
    public AudioClip _audioAmbience;
    public AudioClip _audioFold;
    private AudioObject _audioObjectAmbience;

    public void ResolveReferences()
    {
        _director = ActivationControl.ResolveReference<BriceEventDirector>(_director);
        _keyHole = ActivationControl.ResolveReference<KeyHole>(_keyHole);
        _dialog = ActivationControl.ResolveReference<DialogController>(_dialog);
    }

    public override void Start()
    {
        base.Start();
        _fold = transform.FindChild("_Fold").GetComponent<FoldBehavior>();
        _graphics = _fold.transform.FindChild("_Graphics");
        _animation = _graphics.GetComponent<Animation>();
        // ClampForever holds the last frame while the clip still counts as playing, so the
        // normalizedTime >= 1 check in Update can succeed.
        _animation["crawl_up"].wrapMode = WrapMode.ClampForever;
        _dialog.enabled = false;
        // Stays inactive until BriceEventDirector calls Begin.
        gameObject.SetActiveRecursively(false);
        _isActive = false;
        _givenKey = false;
        _isFolding = false;
    }

    public void Begin()
    {
        gameObject.SetActiveRecursively(true);
        _graphics.gameObject.SetActiveRecursively(false);
    }

    public override void Update()
    {
        if (PidTimer._isPaused || _isFolding)
        {
            return;
        }

        if (!_isActive)
        {
            PlayerBase player = MM.Get._playerManager.GetClosestPlayer(transform.position, _triggerRadius);

            if (player)
            {
                _isActive = true;
                _graphics.gameObject.SetActiveRecursively(true);
                PlayAnim("crawl_up");
                MM.Get._audioManager.PlaySound(_audioClimb, false, transform);
                _audioObjectAmbience = MM.Get._audioManager.PlaySound(_audioAmbience, true, transform);
                // Ambience starts from an interpolation of 0 and is ramped with Interpolate(1, 3).
                _audioObjectAmbience.SetInterpolation(0);
                _audioObjectAmbience.Interpolate(1.0f, 3.0f);
            }
        }
        else
        {
            // The base update and animation redirects only run once a player has triggered the
            // climb.
            base.Update();

            if (_animation.IsPlaying("crawl_up") && _animation["crawl_up"].normalizedTime >= 1)
            {
                _dialog.enabled = true;
            }

            updateAnimRedirects();
        }
    }

    public void GiveKey()
    {
        if (!_givenKey)
        {
            _givenKey = true;
            // The key is placed at _dropKeyPosition in world space, under the level root.
            GameObject keyObject = (GameObject)Object.Instantiate(_keyPrefab, _dropKeyPosition, Quaternion.identity);
            keyObject.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
            _keyHole.ResolveReferences();
            _director.OnReadyToProgress();
            StartCoroutine(FoldAway());
        }
    }

    private IEnumerator FoldAway()
    {
        _isFolding = true;
        yield return new WaitForSeconds(2);

        foreach (GameObject go in _smokeAndEffects)
        {
            // Reparented to the level root, so destroying this object at the end does not take
            // them with it; their emission is stopped.
            go.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
            ParticleEmitter pe = go.GetComponent<ParticleEmitter>();
            if (pe != null)
            {
                pe.emit = false;
            }
        }

        MM.Get._audioManager.PlaySound(_audioFold, false, transform.position);

        _fold.Fold();

        // Polls each frame until the fold's T drops to 0.01 or below.
        while (_fold.GetT() > 0.01f)
        {
            yield return new WaitForEndOfFrame();
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Editor view of the trigger sphere and the key drop point.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, _triggerRadius);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(_dropKeyPosition, Vector3.one * 0.5f);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Releases the looping ambience started by the trigger.
        AudioObject.Release(ref _audioObjectAmbience);
    }
}
