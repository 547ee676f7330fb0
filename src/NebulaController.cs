/*
 * Wraps another controller and distorts its input. On the ground, the horizontal axis is inverted
 * during phases that flip on a random 1.5 to 4 second timer. When the stick is near the center,
 * the axis falls back to a remembered direction. In a beam, GetDirection adds a Perlin-noise push,
 * and GetButtonDown sometimes reports presses the wrapped controller never made. _controller and
 * _player must be set before Initialize, and Update must run each frame to refresh the remembered
 * direction and the inversion timer.
 */
using System;
using UnityEngine;

public class NebulaController : Controller
{
	public Controller _controller;

	public PlayerBase _player;

	private float _direction;

	private bool _inverse;

	private float _inverseTimer;

	public void Initialize()
	{
		this._direction = Mathf.Sign(this._player._dir);
		this._inverse = false;
		this._inverseTimer = this.GetInverseTimerMax();
	}

	private float GetInverseTimerMax()
	{
		return UnityEngine.Random.Range(1.5f, 4f);
	}

	public override void SetAllInputEnabled(bool enabled)
	{
		this._controller.SetAllInputEnabled(enabled);
	}

	public override void SetAllInputDisabled(bool enabled)
	{
		this._controller.SetAllInputDisabled(enabled);
	}

	public override void SetButtonEnabled(InputLayout.Button button, bool enabled)
	{
		this._controller.SetButtonEnabled(button, enabled);
	}

	public override bool AxisEnabled(InputLayout.Axis axis)
	{
		return this._controller.AxisEnabled(axis);
	}

	public override bool ButtonEnabled(InputLayout.Button button)
	{
		return this._controller.ButtonEnabled(button);
	}

	public override bool GetButtonUp(InputLayout.Button button)
	{
		return this._controller.GetButtonUp(button);
	}

	public override Vector3 GetDirection()
	{
		Vector3 result;
		result.x = this.GetAxis(InputLayout.Axis.HORIZONTAL);
		result.y = this.GetAxis(InputLayout.Axis.VERTICAL);
		result.z = 0f;
		if (this._player._currentBeam)
		{
			// Noise scaled by 2π gives a slowly drifting angle. A push of length 0.8 is added, and
			// the result is normalized only when it is longer than 1. For example, stick (1,0)
			// plus push (0,0.8) becomes about (0.78,0.62).
			float angle = Mathf.PerlinNoise(PidTimer._time * 0.5f, 0f) * 2f * Mathf.PI;
			Vector3 push;
			push.x = Mathf.Cos(angle);
			push.y = Mathf.Sin(angle);
			push.z = 0f;
			result += push * 0.8f;
			if (result.sqrMagnitude > 1f)
			{
				result.Normalize();
			}
		}
		return result;
	}

	public override float GetAxis(InputLayout.Axis axis)
	{
		float axis2 = this._controller.GetAxis(axis);
		if (this._player.IsOnGround())
		{
			switch (axis)
			{
			case InputLayout.Axis.HORIZONTAL:
				if (this._inverse)
				{
					axis2 *= -1f;
				}
				// Below 0.3, the remembered direction replaces the value without being inverted.
				// On the ground, HORIZONTAL is therefore either the stick value, possibly
				// inverted, or ±1.
				if (Mathf.Abs(axis2) < 0.3f)
				{
					axis2 = this._direction;
				}
				break;
			}
		}
		else if (axis == InputLayout.Axis.HORIZONTAL && this._inverse)
		{
			axis2 *= -1f;
		}
		return axis2;
	}

	public override bool GetButton(InputLayout.Button button)
	{
		bool button2 = this._controller.GetButton(button);
		return button2;
	}

	public override bool GetButtonDown(InputLayout.Button button)
	{
		bool buttonDown = this._controller.GetButtonDown(button);
		// Perlin noise of the shared time drifts smoothly. On every call where it falls inside a
		// window, such as |noise − 0.3| < 0.015 for JUMP in a beam, a press is injected.
		// INTERACT's window applies both in and out of a beam.
		float noise = Mathf.PerlinNoise(PidTimer._time, 0f);
		if (this._player._currentBeam)
		{
			if (button == InputLayout.Button.CANCEL && Mathf.Abs(noise - 0.5f) < 0.001f)
			{
				return true;
			}
			if (button == InputLayout.Button.JUMP && Mathf.Abs(noise - 0.3f) < 0.015f)
			{
				return true;
			}
		}
		else if (button == InputLayout.Button.JUMP && Mathf.Abs(noise - 0.3f) < 0.01f)
		{
			return true;
		}
		if (button == InputLayout.Button.INTERACT && Mathf.Abs(noise - 0.7f) < 0.01f)
		{
			return true;
		}
		return buttonDown;
	}

	public void Update()
	{
		float dt = PidTimer._deltaTime;
		Vector3 direction = this._controller.GetDirection();
		if (Mathf.Abs(direction.x) > 0.3f)
		{
			// A stick input beyond 0.3 sets the remembered direction. A horizontal collision whose
			// sign opposes the player's facing then overrides it with the collision's sign.
			this._direction = Mathf.Sign(direction.x);
		}
		float horizontalCollision = this._player._collision.GetHorizontalCollision();
		if (Mathf.Abs(horizontalCollision) > 0.1f && Mathf.Sign(this._player._dir) != Mathf.Sign(horizontalCollision))
		{
			this._direction = Mathf.Sign(horizontalCollision);
		}
		if (this._player.IsOnGround())
		{
			// The inversion timer runs only on the ground, so time spent in the air does not bring
			// the next flip closer.
			this._inverseTimer -= dt;
			if (this._inverseTimer < 0f)
			{
				this._inverseTimer = this.GetInverseTimerMax();
				this._inverse = !this._inverse;
			}
		}
	}
}
