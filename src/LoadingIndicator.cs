using UnityEngine;

/// <summary>
/// The seconds since a level load began, under the framerate, while LevelManager loads. It outlives the change of
/// scene and goes when the level has loaded.
/// </summary>
public class LoadingIndicator : MonoBehaviour
{
	private float _start;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		_start = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if (!MM.Get._levelManager.IsLoadingLevel)
		{
			Destroy(gameObject);
		}
	}

	void OnGUI()
	{
		PidGUI.matrix = Matrix4x4.identity;
		PidGUI.Label(new Rect(10.0f, 40.0f, 200.0f, 30.0f), string.Format("loading {0:F1} s", Time.realtimeSinceStartup - _start));
	}
}
