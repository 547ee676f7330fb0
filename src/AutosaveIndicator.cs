/*
 * Shows a saving indicator on screen: an animated lock icon with a localized caption under it,
 * drawn through a GUI hook that survives scene loads. The indicator fades in from the moment it
 * wakes. It stays until OnGameSaved reports a result, then fades out and destroys itself once the
 * end time set there has passed. A failed save swaps the caption text and tints the icon red. The
 * nested icon animates its two texture layers from the real-time clock, so game time scaling does
 * not affect it.
 */
using System;
using System.Linq;
using UnityEngine;

public class AutosaveIndicator : MonoBehaviour
{
    const float TextScale = 0.5f;
	public const float SizeX = 60f;
	public const float SizeY = 60f;
	const float FadeInTime = 0.05f;
    const float FadeOutTime = 0.05f;
    const float VisibleTime = 4.0f;
    AutosaveIcon _icon = null;
    static readonly float OffsetX = 0f;
    static readonly float OffsetY = 50f;
    PidUITextElement _savingText;
    float _spawnTime;
    /// <summary>
    /// End time in real seconds. NaN means no save result has arrived yet, which keeps Render in
    /// its fade-in branch.
    /// </summary>
    float time = float.NaN;
    float _fadeAmount = 1f;

    void Awake()
    {
        _spawnTime = Time.realtimeSinceStartup;
        DontDestroyOnLoad(gameObject);
        MM.Get.RegisterGUIHook(1000, Render);
        // The caption box is twice as wide as the gap from the UI area's left edge to 30 units
        // right of OffsetX. With xMin 10 the width is (0 + 30 - 10) * 2 = 40.
        var size = (AutosaveIndicator.OffsetX + 30f - PidGUI.UIArea.xMin) * 2f;
        _savingText = new PidUITextElement(new TextBoxFormatter(Localize.Get("saving_icon_progress", Localize.Type.System), MM.Get._menuManager.GetStyle("medium italic"), TextScale * Vector2.one, size, 30f), Color.white, Vector2.zero);
        _icon = new AutosaveIcon(Color.white, new Rect(AutosaveIndicator.OffsetX, AutosaveIndicator.OffsetY, AutosaveIndicator.SizeX, AutosaveIndicator.SizeY));
        // Places the icon right of the UI edge by half the width difference between icon and
        // caption, so the narrower one lies within the wider one's span. A 60-wide icon and a
        // 100-wide caption put the icon at xMin + 20.
        _icon.Position = new Vector2(PidGUI.UIArea.xMin + Mathf.Max(_savingText.Size.x - _icon.Size.x, _icon.Size.x - _savingText.Size.x) * 0.5f, AutosaveIndicator.OffsetY);
        // Centres the caption under the icon's bottom edge. In the example above it starts at xMin
        // + 20 + 30 - 50 = xMin.
        _savingText.Position = new Vector2(_icon.Position.x + _icon.Size.x * 0.5f - _savingText.Size.x * 0.5f, _icon.Position.y + _icon.Size.y);
	}

    void OnDestroy()
    {
        MM.Get.FreeGUIHook(Render);
    }

    void Render()
    {
        float fadeAmount = _fadeAmount;
        // Before a result, alpha ramps from 0 to 1 over FadeInTime since spawn. Afterwards it
        // stays 1 until the last FadeOutTime seconds before the end time, then ramps down: 0.025 s
        // before the end it is 0.5.
        if (float.IsNaN(time))
            fadeAmount = Mathf.Clamp01((Time.realtimeSinceStartup - _spawnTime) / AutosaveIndicator.FadeInTime);
        else
        {
            if (time < Time.realtimeSinceStartup)
            {
                Destroy(gameObject);
                return;
            }
            fadeAmount = Mathf.Clamp01((time - Time.realtimeSinceStartup) / AutosaveIndicator.FadeOutTime);
        }

        // Pushes alpha only when it changed, since setting FadeAmount rebuilds both icon layers.
        // The caption copies the icon's whole tint, alpha and colour included.
        if (fadeAmount != _icon.FadeAmount)
        {
            _icon.FadeAmount = fadeAmount;
            _savingText.Tint = _icon.Tint;
        }
        _icon.Render();
        _savingText.Render();
    }

    public void OnGameSaved(SavegameManager.SaveResult result, int slot)
    {
        // Keeps the indicator up at least VisibleTime after spawn and always leaves a full
        // fade-out. Spawning at 10 s and saving at 11 s ends it at 14 s; saving at 20 s ends it at
        // 20.05 s.
        time = Mathf.Max(_spawnTime + AutosaveIndicator.VisibleTime, Time.realtimeSinceStartup + AutosaveIndicator.FadeOutTime);
        if (result != SavegameManager.SaveResult.SAVE_SUCCESS)
        {
            _savingText.Text = Localize.Get("saving_icon_failed", Localize.Type.System);
            _icon.Tint = Color.red;
            _fadeAmount = 0f;
        }
    }

    /// <summary>
    /// Lock icon made of a base and a bar texture sharing one area. The bar rises and drops on a
    /// 1.95 s loop, and both layers recoil as the loop wraps.
    /// </summary>
    public class AutosaveIcon : PidUIElement
    {
		const float UpTime = 1f;
        const float DownTime = 0.2f;
        const float DownStay = 0.75f;
        const float RecoilTime = 0.1f;
        const float RecoilAmount = 3f;
        const float CycleLength = 1.95f;
        const float DownMin = 1.2f;
        const float DownMax = 12f;

        Texture2D _texture;

        Color _color;
        Vector2 _scale;
        Rect _area;
        float _rotation;
        PidUITextureRect _lockBar;
        PidUITextureRect _lockBase;

        public AutosaveIcon(Color color, Rect area)
        {
            _area = area;
            _color = color;
            _rotation = 0f;
            _scale = Vector2.one;

            _lockBar = new PidUITextureRect((Texture2D)Resources.Load("Textures/HUD/Save_lock_2"), _color, _area);
            _lockBase = new PidUITextureRect((Texture2D)Resources.Load("Textures/HUD/Save_lock_1"), _color, _area);
        }

        public override Color Tint
		{
			get { return _color; }
			set
			{
				_color = value;
                UpdateGraphics();
            }
		}

		public override Vector2 Scale
		{
			get { return _scale; }
			set
			{
				_scale = value;
                UpdateGraphics();
                if (OnSizeChanged != null)
                    OnSizeChanged(this);
			}
		}

		public override Vector2 Position
		{
			get { return new Vector2(_area.xMin, _area.yMin); }
			set
			{
				_area = new Rect(value.x, value.y, _area.width, _area.height);
                UpdateGraphics();
            }
		}

		public override Vector2 Size
		{
			get { return new Vector2(_area.width * _scale.x, _area.height * _scale.y); }
		}

		public override float Rotation
		{
			get {return _rotation;}
			set {_rotation = value;}
		}

		public override void Render()
		{
            // Both layers share the recoil offset and the bar adds its lift offset on top. Both
            // offsets are taken from the same cycle position, so they stay in step.
            _lockBar.Position = new Vector2(Position.x, Position.y + GetYOffset(Time.realtimeSinceStartup % AutosaveIcon.CycleLength) + GetYOffset2(Time.realtimeSinceStartup % AutosaveIcon.CycleLength));
            _lockBase.Position = new Vector2(Position.x, Position.y + GetYOffset2(Time.realtimeSinceStartup % AutosaveIcon.CycleLength));

            _lockBase.Render();
            _lockBar.Render();
		}

		public override PidUIElement Clone()
		{
			var result = new AutosaveIcon(_color, _area);
			result.OnSizeChanged = null;
			return result;
		}

		public override PidUIElement[] Split()
		{
			return null;
		}

        /// <summary>
        /// Called by every setter, so both layers pick up colour, scale and current offsets as soon
        /// as a property changes.
        /// </summary>
        void UpdateGraphics()
        {
            _lockBar.Tint = _color;
            _lockBase.Tint = _color;

            _lockBar.Position = new Vector2(Position.x, Position.y + GetYOffset(Time.realtimeSinceStartup % AutosaveIcon.CycleLength) + GetYOffset2(Time.realtimeSinceStartup % AutosaveIcon.CycleLength));
            _lockBase.Position = new Vector2(Position.x, Position.y + GetYOffset2(Time.realtimeSinceStartup % AutosaveIcon.CycleLength));

            _lockBar.Scale = Scale;
            _lockBase.Scale = Scale;
        }

        public float FadeAmount
        {
            get { return _color.a; }
            set
            {
                _color.a = value;
                UpdateGraphics();
            }
        }

        /// <summary>
        /// Bar offset over one cycle: 12 for the first 0.75 s, then a half-sine ease down to 1.2
        /// over 1 s, then an ease back to 12 in the last 0.2 s. At cycle time 1.25 the ease is
        /// halfway, giving 0.5 * 10.8 + 1.2 = 6.6.
        /// </summary>
        static float GetYOffset(float cycleTime)
        {
            if (cycleTime <= AutosaveIcon.DownStay)
                return AutosaveIcon.DownMax;
            if (cycleTime <= (AutosaveIcon.DownStay + AutosaveIcon.UpTime))
            {
                var time = Mathf.Max(0f, (cycleTime - AutosaveIcon.DownStay) / AutosaveIcon.UpTime);
                var height = Mathf.Sin(time * Mathf.PI - Mathf.PI * 0.5f) * 0.5f + 0.5f;
                return (1f - height) * (AutosaveIcon.DownMax - AutosaveIcon.DownMin) + AutosaveIcon.DownMin;
            }
            var time_ = (cycleTime - AutosaveIcon.UpTime - AutosaveIcon.DownStay) / AutosaveIcon.DownTime;
            var height_ = Mathf.Sin(time_ * Mathf.PI - Mathf.PI * 0.5f) * 0.5f + 0.5f;
            return height_ * (AutosaveIcon.DownMax - AutosaveIcon.DownMin) + AutosaveIcon.DownMin;
        }

        /// <summary>
        /// For the first 0.1 s of each cycle, returns an offset easing from 3 to 0 on a half
        /// cosine. This starts just as the bar's offset has returned to 12 and the cycle wraps.
        /// </summary>
        static float GetYOffset2(float cycleTime)
        {
            if (cycleTime <= AutosaveIcon.RecoilTime)
            {
                var time = Mathf.Max(0f, cycleTime / AutosaveIcon.RecoilTime);
                var height = Mathf.Cos(time * Mathf.PI) * 0.5f + 0.5f;
                return height * AutosaveIcon.RecoilAmount;
            }
            return 0f;
        }
    }
}
