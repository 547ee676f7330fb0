/*
 * Plays a clip when a collision's summed impact force exceeds _minimumForce, at most once per
 * _minimumDeltaTime. The clip is chosen at random or in turn, and it either stays where the hit
 * happened or follows the transform. It can cut off the previous clip, and releases its audio
 * object on destroy.
 */
using UnityEngine;

[AddComponentMenu("Audio/PlaySoundOnCollide")]
public class PlaySoundOnCollide
: MonoBehaviour
{
	public enum Mode
	{
		RANDOM,
		SEQUNTIAL
	}

	public Mode _mode;
	public AudioClip[] _clips;
	public float _minimumDeltaTime;
	public float _minimumForce = 1.0f;
	public bool _stopPreviousSound;
	public bool _followTransform = false;

	private AudioObject _ao;
	/// <summary>
	/// Starts at negative infinity so the first collision always passes the time check.
	/// </summary>
	private float _timestamp = float.NegativeInfinity;
	/// <summary>
	/// Starts at -1 so the first sequential pick is clip 0; with 3 clips the order is 0, 1, 2, 0.
	/// </summary>
	private int _index = -1;

	public void OnCollisionEnter( UnityEngine.Collision collision )
	{
		if( PidTimer._time - _timestamp < _minimumDeltaTime )
		{
			return;
		}

		Vector3 force = collision.impactForceSum;
		// Compares squared lengths, which gives the same result as comparing the force magnitude
		// against _minimumForce.
		if( force.sqrMagnitude > _minimumForce * _minimumForce )
		{
			_timestamp = PidTimer._time;

			if( _stopPreviousSound && _ao != null )
			{
				_ao._source.Stop();
				_ao = null;
			}

			int index = 0;
			if( _mode == Mode.RANDOM )
			{
				index = Random.Range( 0, _clips.Length );
			}
			else if( _mode == Mode.SEQUNTIAL )
			{
				index = ++_index % _clips.Length;
			}

			if( _followTransform )
			{
				// Passing the transform rather than a position lets the sound move with the
				// object.
				_ao = MM.Get._audioManager.PlaySound( _clips[ index ], false, transform );
			}
			else
			{
				_ao = MM.Get._audioManager.PlaySound( _clips[ index ], false, transform.position );
			}
		}
	}

	public void OnDestroy()
	{
		AudioObject.Release( ref _ao );
	}
}
