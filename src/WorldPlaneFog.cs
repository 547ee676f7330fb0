using UnityEngine;

/// <summary>
/// The depth fog image effect on the camera: the fog goes from _startFogColor at _startZ to
/// _endFogColor at _endZ, and blurs from _blurStartZ to _blurEndZ. The engine stand-in draws
/// nothing, so it only holds its values.
/// </summary>
public class WorldPlaneFog : MonoBehaviour
{
	public Color32 _startFogColor;
	public Color32 _endFogColor;
	public float _startZ;
	public float _endZ;
	public float _blurStartZ;
	public float _blurEndZ;
}
