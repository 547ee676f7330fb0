/*
 * Turns each newly emitted trail particle to face the object's direction of travel, and restores
 * emission whenever its rate is found at zero. Start caches the configured rate that FixedUpdate
 * puts back.
 */
using UnityEngine;

public class ChallengePlayerTrail : MonoBehaviour
{
    ParticleSystem _particleSystem;
    int _lastCount;
    Vector3 _lastPos;

    float _originalDistance;
    bool _turnBackOn = false;

    void Start ()
    {
        _particleSystem     = gameObject.GetComponent<ParticleSystem>();
        _originalDistance   = _particleSystem.emissionRate;
        _lastPos            = transform.position;
    }

    void FixedUpdate()
    {
        if ( _turnBackOn )
        {
            _particleSystem.emissionRate = _originalDistance;
            _turnBackOn = false;
        }

        // A rate found at zero is restored on the next fixed step, so zeroing it lasts one step.
        if ( _particleSystem.emissionRate == 0.0f )
        {
            _turnBackOn = true;
        }
    }
	
	void LateUpdate ()
    {
        if ( _particleSystem.particleCount > 0 && _lastCount < _particleSystem.particleCount )
        {
            ParticleSystem.Particle[] temp = new ParticleSystem.Particle[_particleSystem.particleCount];
            int count = _particleSystem.GetParticles(temp);

            Vector3 dir = Vector3.Normalize( transform.position - _lastPos );
            // side is (-1, 0, 0), so moving toward positive x gives a negative sign. The sign
            // turns the unsigned 0–180 angle from up into a signed rotation.
            Vector3 side  = Vector3.Cross( Vector3.forward, Vector3.up);

            float sign  = Mathf.Sign( Vector3.Dot( dir,side ) );

            temp[count-1].rotation = Vector3.Angle(dir, Vector3.up) * sign; 
            _particleSystem.SetParticles(temp, count);
        }

        _lastCount  = _particleSystem.particleCount;
        _lastPos    = transform.position;
	}

    public void Activate()
    {
        _particleSystem.enableEmission = true;
    }

    public void Deactivate()
    {
        _particleSystem.enableEmission = false;
    }
}
