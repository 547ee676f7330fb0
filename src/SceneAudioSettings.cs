using UnityEngine;

/// <summary>
/// The volume of each sound category in a scene, kept by the AudioManager across loads. A category
/// that the scene does not set plays at 0.8.
/// </summary>
public class SceneAudioSettings : MonoBehaviour
{
	/// <summary>
	/// One volume per AudioType.Category, indexed by the category's value.
	/// </summary>
	public float[] _volumes = DefaultVolumes();

	public float GetByCategory(AudioType.Category c)
	{
		return _volumes[(int)c];
	}

	public void SetCategory(AudioType.Category c, float value)
	{
		_volumes[(int)c] = value;
	}

	/// <summary>
	/// The new scene's settings take over the volumes the game has set so far.
	/// </summary>
	public static void CopySettings(SceneAudioSettings from, SceneAudioSettings to)
	{
		to._volumes = (float[])from._volumes.Clone();
	}

	private static float[] DefaultVolumes()
	{
		float[] volumes = new float[System.Enum.GetValues(typeof(AudioType.Category)).Length];
		for (int i = 0; i < volumes.Length; i++)
		{
			volumes[i] = 0.8f;
		}
		return volumes;
	}
}
