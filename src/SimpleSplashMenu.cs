/*
 * Shows one image centred on screen, fading through its base class. It closes once its deadline
 * passes, or earlier on OK or Cancel when it is skippable.
 */
using UnityEngine;

public class SimpleSplashMenu : FadingMenu<BlendFader> {
	private Texture2D _image;
	private PidUITextureRect _background;
	private float _closeTime;
	private bool _skip = false;

	public SimpleSplashMenu(Texture2D image, float time, bool skip) {
		PlayMenuSounds = true;
		_skip = skip;
		_image = image;
		// The deadline uses real time taken at construction, not at Start, so any delay before the
		// menu appears is counted against it.
		_closeTime = Time.realtimeSinceStartup + time;
	}

	protected override void Start() {
		// Centres the image. A 1280-wide screen and a 512-wide image give x = (1280 − 512) × 0.5 =
		// 384.
		_background = new PidUITextureRect(_image, Color.white, new Rect((PidGUI.ScreenArea.width - _image.width) * 0.5f, (PidGUI.ScreenArea.height - _image.height) * 0.5f, _image.width, _image.height));
		BackgroundColor = Color.clear;
	}

	public override void InternalUpdate(Controller c)
	{
		if (_skip)
		{
			if (c.GetButtonDown(InputLayout.Button.OK) || c.GetButtonDown(InputLayout.Button.CANCEL))
				Complete();
		}
		base.InternalUpdate(c);
	}

	public override void Render() {
		_background.Tint = new Color(1f, 1f, 1f, Fade);
		_background.Render();
		base.Render();
		
		// The deadline is checked only while rendering.
		if (Time.realtimeSinceStartup > _closeTime) {
			Complete();
		}
	}
}
