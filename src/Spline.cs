using UnityEngine;

/// <summary>
/// A spline laid out in the scene: its child transforms, in order, are the points of a Catmull-Rom
/// spline. The points are kept relative to this transform, so the spline moves with it.
/// </summary>
public class Spline : MonoBehaviour
{
	public bool _looping;

	[HideInInspector]
	public CatmullRomSpline _Spline;

	/// <summary>
	/// Built in Awake, so the users that read _Spline in their Start find it ready.
	/// </summary>
	void Awake()
	{
		_Spline = new CatmullRomSpline();
		_Spline._parent = transform;

		for (int i = 0; i < transform.childCount; i++)
		{
			_Spline.Add(transform.GetChild(i).position);
		}
		_Spline.Build(_looping);
	}
}
