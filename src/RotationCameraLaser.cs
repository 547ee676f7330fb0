/*
 * Adds a laser to the camera's stick whose length is cast every unpaused frame against Collidable
 * geometry, up to _maxLength, and sizes the beam graphics and a collision box to it. The beam
 * widens over its first half second and flickers by two sine terms, while a looping sound plays
 * until the object is destroyed.
 */
using UnityEngine;

public class RotationCameraLaser : RotationCamera
{
	public float _maxLength = 10;

	Transform _beamBase;

	private int _mask;
	private float _length;
	private float _time;
	private Transform _laser;
	private Transform _laserBase;
	private Transform _laserCtrl;
	private Transform _laserCollision;
	public AudioClip _audioLaserLoop;
	AudioObject _audioObjectLaserLoop;
	
	public float _audioVolumeModifier = 1f;
	
	public override void Start()
	{
		base.Start ();
		
		_laser = base.transform.Find("stickcam/Stick/laserBeam");
		_laserBase = _laser.Find("_Graphics/ctrl_beamLaserOuter");
		_laserCtrl = _laserBase.Find("ctrl_top");
		_laserCtrl.localPosition = Vector3.zero;
		
		_laserCollision = _laser.Find("_Collision");
		_laserCollision.localScale = Vector3.zero;
		
		_mask = Masks.Get("Collidable");
		// float.Epsilon keeps the starting length above zero.
		_length = Mathf.Max(float.Epsilon, RaycastLaser());

		_audioObjectLaserLoop = MM.Get._audioManager.PlaySound(_audioLaserLoop, true, transform.position);
		_audioObjectLaserLoop.MultiplyVolume(_audioVolumeModifier);
		_audioObjectLaserLoop._immuneToMusicBox = true;
		
		// The laser collider ignores the body and stick colliders, so the camera cannot block its
		// own beam.
		Physics.IgnoreCollision(transform.Find("_Collision").collider, _laserCollision.collider);
		Physics.IgnoreCollision(transform.Find("stickcam/Stick/_Collision").collider, _laserCollision.collider);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release( ref _audioObjectLaserLoop );
	}

	private float RaycastLaser()
	{
		Ray ray = new Ray(_laser.position, _laser.up);
		// The nearest hit is found by taking the smallest distance; with no hit the length stays
		// _maxLength.
		RaycastHit[] hit = Physics.RaycastAll(ray, _maxLength, _mask);
		float length = _maxLength;
		foreach (RaycastHit rh in hit)
		{
			if (rh.distance < length) { length = rh.distance; }
		}
		return length;
	}

	public override void Update()
	{
		base.Update();
		
		if (PidTimer._isPaused) return;
		
		float dt = PidTimer._deltaTime;
		_time += dt;

		_length = Mathf.Max(0.01f, RaycastLaser());

		// dx reaches its clamp of 10 after 0.5 s, giving scale 1; the sine terms vary it by up to
		// 14%.
		float dx = _time * 20;
		dx = Mathf.Clamp(dx, 0f, 10f);
		dx *= 1 + 0.06f * Mathf.Sin(50000 * _time * Mathf.PI / 180) + 0.08f * Mathf.Sin(5000 * _time * Mathf.PI / 180);
		_laserBase.localScale = new Vector3(dx / 10, dx / 10, 1);
		_laserCtrl.localPosition = Vector3.forward * _length;

		// The box is centred at half the length along local up, so it spans from the base to the
		// hit point.
		_laserCollision.localPosition = new Vector3(0, _length * 0.5f, 0);
		_laserCollision.localScale = new Vector3(0.2f, _length, 3);
	}
}
