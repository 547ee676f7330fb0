using UnityEngine;

/// <summary>
/// The full-screen blur image effect on the camera (behind the backpack HUD); blurSpread 0 is no
/// blur. The engine stand-in draws nothing, so it only holds its values.
/// </summary>
public class PidBlur : MonoBehaviour
{
	public float blurSpread;
}
