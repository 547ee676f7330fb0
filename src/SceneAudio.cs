using UnityEngine;

/// <summary>
/// A looping sound placed in the scene: it starts with the scene and can be switched off and on
/// again. It starts in Awake, so a Start elsewhere in the scene can already switch it off.
/// </summary>
public class SceneAudio : MonoBehaviour
{
	public AudioClip _clip;

	private AudioObject _audioObject;

	void Awake()
	{
		TurnOnSound();
	}

	/// <summary>
	/// Does nothing while the sound is already playing, so the loop is never doubled.
	/// </summary>
	public void TurnOnSound()
	{
		if (_audioObject == null)
		{
			_audioObject = MM.Get._audioManager.PlaySound(_clip, true, transform);
		}
	}

	public void TurnOffSound()
	{
		AudioObject.Release(ref _audioObject);
	}

	void OnDestroy()
	{
		AudioObject.Release(ref _audioObject);
	}
}
