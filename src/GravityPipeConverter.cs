/*
 * Shows a gravity pipe's lit state by fading material alpha toward 0.9 when lit or 0.2 when unlit.
 * Alpha rises at 10 per second and falls at 0.5 per second, so lighting up takes 0.07 s and fading
 * out takes 1.4 s.
 */
using UnityEngine;

public class GravityPipeConverter : PidBehaviour
{
    public AudioClip _activateSound;

    bool _lit;
    public bool Lit
    {
        get { return _lit; }
    }

    Material _material;
    float _lightUpSpeed     = 10.0f;
    float _fadeOutSpeed     = 0.5f;
    float _litAlpha         = 0.9f;
    float _unlitAlpha       = 0.2f;
    float _currentAlpha     = 0.2f;
    Color _color            = Color.white;

    public override void Start()
    {
        // Drives the second material of the _Graphics renderer.
        _material = this.transform.Find( "_Graphics" ).renderer.materials[1];
        SetAlpha();
    }

    public void SetLit( bool l )
    {
        if( ! _lit && l ) {
            // The activation sound plays only on an off-to-on change.
            MM.Get._audioManager.PlaySound( _activateSound, false, this.transform.position );
        }
        _lit = l;
    }

    public override void Update()
    {
        // Alpha stays frozen while PidTimer reports a pause.
        if( PidTimer._isPaused ) {
            return;
        }
        float dt = PidTimer._deltaTime;
        _currentAlpha = Mathf.MoveTowards( _currentAlpha, _lit ? _litAlpha : _unlitAlpha, dt * ( _lit ? _lightUpSpeed : _fadeOutSpeed ) );
        SetAlpha();
    }

    void SetAlpha()
    {
        _color.a = _currentAlpha;
        _material.color = _color;
    }
}
