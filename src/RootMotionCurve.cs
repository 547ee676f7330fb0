using UnityEngine;

/// <summary>
/// The root motion of an animation, baked into curves over the clip's normalized time (0 to 1), so
/// a script can move the body along with the clip.
/// </summary>
public class RootMotionCurve : MonoBehaviour
{
	public AnimationCurve _positionX = new AnimationCurve();
	public AnimationCurve _positionY = new AnimationCurve();
}
