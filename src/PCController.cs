/*
 * Keyboard-style HWController that builds the horizontal and vertical axes from the layout's
 * directional buttons. Opposite buttons held together cancel to 0, and every other axis, or a
 * disabled one, reads 0.
 */
using UnityEngine;

public class PCController : HWController
{
	public override Vector3 GetDirection()
	{
		return new Vector3(0f, 0f, 0f)
		{
			x = this.GetAxis(InputLayout.Axis.HORIZONTAL),
			y = this.GetAxis(InputLayout.Axis.VERTICAL)
		};
	}

	public override float GetAxis(InputLayout.Axis axis)
	{
		float value = 0f;
		if (this._layout.AxisEnabled(axis))
		{
			switch (axis)
			{
			case InputLayout.Axis.HORIZONTAL:
				value += ((!this._layout.GetButton(InputLayout.Button.LEFT)) ? 0f : (-1f));
				value += ((!this._layout.GetButton(InputLayout.Button.RIGHT)) ? 0f : 1f);
				break;
			case InputLayout.Axis.VERTICAL:
				value += ((!this._layout.GetButton(InputLayout.Button.UP)) ? 0f : 1f);
				value += ((!this._layout.GetButton(InputLayout.Button.DOWN)) ? 0f : -1f);
				break;
			}
		}
		return value;
	}
}
