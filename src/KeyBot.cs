/*
 * Adds a lamp to a wheel bot whose halo alpha eases toward a target. ToggleLamp sets the light and
 * the target, and Update moves the alpha toward it. The lamp meshes stay hidden for _spawnedTimer
 * seconds after spawning.
 */
using UnityEngine;

public class KeyBot : WheelBot
{
    public GameObject _light;
    public Renderer _lamp;
    public Renderer _lampWire;
    public Renderer _halo;

    private Material _lampMat;
    private Material _haloMat;
    
    private float _haloAlpha;
    private float _haloTarget;

    [HideInInspector] public float _spawnedTimer;
    
    public override void Start()
    {
        base.Start();

        _lampMat = _lamp.material;
        _haloMat = _halo.material;

        // Set halo to invisible
        Color color = _haloMat.GetColor("_MainColor");
        _haloAlpha = 0f;
        color.a = _haloAlpha;
        _haloMat.SetColor("_MainColor", color);

        // The off target is 0.3, so from alpha 0 the halo fades in over 2 s.
        ToggleLamp(false);

        if (_spawnedTimer > 0f)
            _lamp.gameObject.active = _lampWire.gameObject.active = false;
    }

    public override void Update()
    {
        // Keep the base update forst
        base.Update();

        if (PidTimer._isPaused)
            return;

        if (_spawnedTimer > 0f)
        {
            _spawnedTimer -= PidTimer._deltaTime;
            if (_spawnedTimer <= 0f)
                _lamp.gameObject.active = _lampWire.gameObject.active = true;
        }

        // The alpha changes by 0.15 per second, so turning off from 1 down to 0.3 takes about 4.7
        // s.
        _haloAlpha = Mathf.MoveTowards(_haloAlpha, _haloTarget, PidTimer._deltaTime * 0.15f);
        Color color = _haloMat.GetColor("_MainColor");
        color.a = _haloAlpha;
        _haloMat.SetColor("_MainColor", color);
    }

    public void ToggleLamp(bool l)
    {
        _light.SetActiveRecursively(l);
        _haloTarget = l ? 1f : 0.3f;
        // Switching on snaps the halo to full, so only switching off fades.
        if (l) _haloAlpha = _haloTarget;
        Color color = _lampMat.GetColor("_MainColor");
        color.a = l ? 1f : 0.5f;
        _lampMat.SetColor("_MainColor", color);
    }
}
