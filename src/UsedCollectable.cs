/*
 * Flies a collected item along a three-segment quadratic Bézier path from start through mid to
 * end, growing it from zero to a random size. Meanwhile a looping pull sound fades in and rises in
 * pitch. Init builds the curve and starts the sound. Update advances _time at 1.5 per second, so
 * the flight lasts about 0.67 s; at the end it plays a random collected sound, releases the pull
 * sound, detaches the trail child and destroys the object.
 */
using UnityEngine;
using System;
using System.Linq;

public class UsedCollectable : PidBehaviour
{
	public AudioClip[] _collectedSounds;
	public AudioClip _collectingSound;
	QuadraticBezierCurve _curve;
	float _time;
	float _size;
	
	AudioObject _audioObjectPull;
	float _pullVolume;
	
	public void Init(Vector3 center, Vector3 start, Vector3 mid, Vector3 end)
	{
		_curve = new QuadraticBezierCurve();
		
		// This control point sits at mid's height, 2 units from start on the side away from end.
		Vector3 p1 = start + new Vector3(2*Mathf.Sign(start.x - end.x), (start.y-mid.y)*-1);
		Vector3 e = Vector3.Lerp(mid, end, 0.5f);
		e += new Vector3(-0.5f*Mathf.Sign(start.x - end.x), -0.5f);
		Vector3 p2 = Vector3.Lerp(mid, e, 0.5f);
		// Pushes the middle control point 0.65 units outward from center so that segment bulges
		// away from it.
		p2 += Vector3.Normalize(p2-center)*0.65f;

		
		Vector3 p3 = Vector3.Lerp(e, end, 0.5f);
		p3.y = end.y - 0.45f;

		_curve.AddSegment(start, 	p1, mid);
		_curve.AddSegment(mid, 		p2, e);
		_curve.AddSegment(e, 		p3, end);
		
		_size = UnityEngine.Random.Range(0.1f, 0.25f);
		transform.localScale = Vector3.zero;
		
		AudioType at;
		_audioObjectPull = MM.Get._audioManager.PlaySound(_collectingSound, true, transform, out at);
		// A random start offset keeps several pull sounds from playing in step.
		_audioObjectPull._source.time = UnityEngine.Random.Range(0.0f, _audioObjectPull._source.clip.length);
		_audioObjectPull.SetVolume(0.0f);
		_pullVolume = at._volume;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		AudioObject.Release(ref _audioObjectPull);
	}
	
	public override void Update ()
	{
		if(PidTimer._isPaused || _curve == null)
		{
			return;
		}

		transform.localScale = Vector3.one*Mathf.MoveTowards(transform.localScale.x, _size, PidTimer._deltaTime*0.5f);

		_time+= PidTimer._deltaTime*1.5f;

		if(_audioObjectPull)
		{
			// Pitch climbs from 1 to 8 as _time goes from 0 to 1.
			float lerp = Mathf.Lerp(1.0f, 8.0f, _time);
			_audioObjectPull._source.pitch = lerp;
			_audioObjectPull.SetVolume(Mathf.Min(_audioObjectPull.Volume + PidTimer._deltaTime*2.0f, _pullVolume));
		}
		
		if(_time >= 1.0f)
		{
			MM.Get._audioManager.PlaySound(_collectedSounds[UnityEngine.Random.Range(0,_collectedSounds.Length)], false, transform.position);
			AudioObject.Release(ref _audioObjectPull);
			// Detaching the trail keeps it from being destroyed along with the object.
			transform.Find("trail").parent = null;
			Destroy(gameObject);
		}
		else
		{
			Vector3 velocity;
			_curve.Evaluate(_time, out _position, out velocity);
			transform.position = _position;
		}
	}
}
