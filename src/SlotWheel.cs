using UnityEngine;

/// <summary>
/// A wheel of the Gourmand's slot screens with the four foods on its faces, a quarter turn apart.
/// ScrollTo spins it, after a delay, through at least a full turn and eases it to a stop on the
/// food asked for.
/// </summary>
public class SlotWheel : MonoBehaviour
{
	public float _spinTime = 1.5f;

	private Quaternion _startRotation;
	private float _angle;
	private float _fromAngle;
	private float _toAngle;
	private float _timer;
	private bool _spinning;

	void Awake()
	{
		_startRotation = transform.localRotation;
	}

	public void ScrollTo(GourmandFoodCrate.Type t, float delay)
	{
		_fromAngle = _angle % 360f;
		_toAngle = (int)t * 90f + 720f;
		_timer = -delay;
		_spinning = true;
	}

	void Update()
	{
		if (PidTimer._isPaused || !_spinning)
		{
			return;
		}

		_timer += PidTimer._deltaTime;
		if (_timer < 0f)
		{
			return;
		}

		float t = Mathf.Clamp01(_timer / _spinTime);
		_angle = Mathf.Lerp(_fromAngle, _toAngle, 1f - (1f - t) * (1f - t));
		transform.localRotation = _startRotation * Quaternion.AngleAxis(_angle, Vector3.right);

		if (t >= 1f)
		{
			_spinning = false;
		}
	}
}
