/*
 * Tints the material from _startColor to _endColor over _timeToEnd seconds after a _timeOffset
 * delay, restarting on each enable.
 */
using UnityEngine;

public class MaterialFade : MonoBehaviour {

	public float _timeOffset = 0.1f;
	public float _timeToEnd = 0.4f;

	public Color _startColor;
	public Color _endColor;

	private float _timer = 0;

	private Material _material;

	void Start () {
		_material = renderer.material;
	}

	void OnEnable () {
		_timer = 0f;
	}

	void Update () {
		_timer += PidTimer._deltaTime;
		float mod = Mathf.Max(_timer - _timeOffset,0f) / _timeToEnd;
		_material.SetColor("_TintColor",Color.Lerp(_startColor,_endColor,mod));
	}
}
