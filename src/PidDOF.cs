using UnityEngine;

/// <summary>
/// The depth-of-field image effect on a child of the camera. The engine stand-in draws nothing,
/// so it only holds its values.
/// </summary>
public class PidDOF : MonoBehaviour
{
	public float _blurSpread;
}
