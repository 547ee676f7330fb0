/*
 * Plays a random clip from _audio0 at this object's position when an animation event calls Event0.
 */
using UnityEngine;

public class PlaySoundOnAnimationEvent : MonoBehaviour
{
	public AudioClip[] _audio0;

	public void Event0()
	{
		PlayClip( _audio0[ Random.Range( 0, _audio0.Length ) ] );
	}

	void PlayClip( AudioClip clip )
	{
		MM.Get._audioManager.PlaySound( clip, false, transform.position );
	}
}
