/*
 * Scatters the child pieces of a shattered object. Start gives each piece a random speed, a random
 * spin on the chosen axes and a fixed transparency. Update then pushes each piece away from
 * _offset, spins it, slows it and fades it. The object destroys itself once every speed has
 * reached zero.
 */
using System;
using UnityEngine;

public class BrokenParts : PidBehaviour {
	public enum Axles { XYZ = 0, X = 1, Y = 2, Z = 3, XY = 4, YZ = 5, XZ = 6, NONE = 7 };

	public BrokenParts.Axles _axles;
	private Transform[] _parts;
	public Vector3 _offset = Vector3.zero;
	public float _brokenAlpha = 0.4f;
	private float[] _speed;
	public float _minSpeed = 3.0f;
	public float _maxSpeed = 6.0f;
	private Vector3[] _rotations;

	/// <summary>
	/// Each of these three tests reports whether its axis is part of the chosen Axles combination.
	/// NONE matches none of them, so pieces then fly without spinning.
	/// </summary>
	private bool DoesX() {
		return _axles == Axles.X || _axles == Axles.XY || _axles == Axles.XZ || _axles == Axles.XYZ;
	}
	private bool DoesY() {
		return _axles == Axles.Y || _axles == Axles.XY || _axles == Axles.YZ || _axles == Axles.XYZ;
	}
	private bool DoesZ() {
		return _axles == Axles.Z || _axles == Axles.XZ || _axles == Axles.YZ || _axles == Axles.XYZ;
	}

	public override void Start() {
		// GetComponentsInChildren also returns this object's own transform. Update leaves that
		// transform in place, but its speed still counts toward the destroy check.
		_parts = GetComponentsInChildren<Transform>();
		_speed = new float[_parts.Length];
		_rotations = new Vector3[_parts.Length];

		for (int i = 0; i < _speed.Length; i++) {
			_speed[i] = UnityEngine.Random.Range(_minSpeed, _maxSpeed);
			_rotations[i] = new Vector3(
				DoesX() ? UnityEngine.Random.Range(-360f, 360f) : 0,
				DoesY() ? UnityEngine.Random.Range(-360f, 360f) : 0,
				DoesZ() ? UnityEngine.Random.Range(-360f, 360f) : 0
				);

			if (_parts[i].renderer) {
				Color c = _parts[i].renderer.material.GetColor("_MainColor");
				c.a = _brokenAlpha;
				_parts[i].renderer.material.SetColor("_MainColor", c);
			}
		}
	}

	public override void Update() {
		if (PidTimer._isPaused) {
			return;
		}
		float delta = PidTimer._deltaTime;
		bool destroy = true;
		for (int i = 0; i < _parts.Length; i++) {
			if (_parts[i] != transform) {
				_parts[i].localPosition += (_parts[i].localPosition - _offset).normalized * _speed[i] * delta;
				_parts[i].Rotate(_rotations[i] * _speed[i] * delta * 0.2f);

				// Below speed 2.5 the alpha follows the speed: 2.5 gives 0.4, 2.0 gives 0.2 and
				// 1.5 gives 0.
				if (_speed[i] < 2.5f && _parts[i].renderer) {
					Color c = _parts[i].renderer.material.GetColor("_MainColor");
					c.a = (_speed[i] - 1.5f) * 0.4f;
					_parts[i].renderer.material.SetColor("_MainColor", c);
				}
			}
			// Speeds drop by 7.5 per second, so a piece that starts at the maximum of 6 stops
			// after 0.8 seconds.
			_speed[i] = Mathf.MoveTowards(_speed[i], 0.0f, delta * 7.5f);
			if (_speed[i] > 0.0f) { destroy = false; }
		}

		if (destroy) {
			Destroy(gameObject);
		}
	}
}
