/*
 * Busy overlay for asynchronous work that reveals itself in stages after opening: a pulsing star
 * at 2 s, a dark backdrop at 3.5 s and the wait text at 5.5 s. Short waits therefore show little
 * or nothing. Complete only stamps a close time. InternalUpdate then fades each layer out over its
 * own duration and pops the menu when all three are invisible, and Render draws from the
 * visibility values that InternalUpdate computed.
 */
using UnityEngine;

public class SimpleBusyMenu : MenuBase
{
    public object _customData;

    private PidUITextElement _nodeNotification;
    private PidUIVerticalArranger _arranger;

    private string _notification = MainMenuBase.GetString("info_please_wait", Localize.Type.System);

    /// <summary>
    /// Open time is negative infinity before Start. Close time stays positive infinity until
    /// Complete, and an infinite close time means no fade-out has begun.
    /// </summary>
    private float _menuOpenTime     = float.NegativeInfinity;
    private float _menuCloseTime    = float.PositiveInfinity;

    public SimpleBusyMenu()
    {
        PlayMenuSounds = true;
    }

    public SimpleBusyMenu(string text)
    {
        PlayMenuSounds = true;
        _notification = text;
    }

    private static Rect     StarLocation        = new Rect(350f, 500f, 64f, 64f);
    private static string   StarTexture         = "GUI/CoOp/CoOpStarGlow";

    private static float    StarPulseFrequency  = 5f;       // Pulses per second
    private static float    StarPulseMin        = 0.25f;    // Between 0 and 1
    private static float    StarPulseMax        = 1.0f;     // Between 0 and 1
    private static float    StarDelay           = 2.0f;     // This is how long we wait before we start the animation
    private static float    StarFadeInTime      = 1.0f;     // The animation takes this time to fade in
    private static float    StarFadeOutTime     = 0.5f;     // The animation takes this time to fade out
    private static float    FadeDelay           = 3.5f;     // This is how long we wait until we should fade in
    private static float    FadeInTime          = 1.0f;     // How long the fade takes
    private static float    FadeOutTime         = 0.5f;     // How long the fade takes
    private static float    TextDelay           = 5.5f;     // This is how long we wait until we should fade in
    private static float    TextFadeInTime      = 1.0f;     // How long the fade takes
    private static float    TextFadeOutTime     = 0.5f;     // How long the fade takes
    private static Color    BackgroundColor     = new Color(3f / 255f, 16f / 255f, 21f / 255f, 1f);

    private Texture2D _starTexture;

    private float _starVisibility;
    private float _notifyVisibility;
    private float _fadeVisibility;

    public override bool Transparent
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Only records the close time; the fade-outs and the pop happen later in InternalUpdate, so
    /// the menu does not vanish immediately.
    /// </summary>
    public void Complete()
    {
        _menuCloseTime = Time.realtimeSinceStartup;
    }
    
    override protected void Start()
    {
        _starTexture = (Texture2D)Resources.Load(StarTexture);

        _arranger = new PidUIVerticalArranger(PidGUI.UIArea, 30f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER);
        _nodeNotification = _arranger.AddElement<PidUITextElement>(MainMenuBase.DefaultTextElement(_notification));

        _menuOpenTime = Time.realtimeSinceStartup;
    }

    public override void InternalUpdate(Controller c)
    {
        float now = Time.realtimeSinceStartup;

        // Star stuff
        float starFader = Mathf.Clamp01((Mathf.Max(0f, now - _menuOpenTime - StarDelay) / StarFadeInTime));
        // For example, 2.5 s after opening starFader is (2.5 - 2) / 1 = 0.5, and 0.25 s after
        // Complete starFadeOut is 1 - 0.25 / 0.5 = 0.5.
        float starFadeOut = float.IsInfinity(_menuCloseTime) ? 1f : 1f - Mathf.Clamp01((Mathf.Max(0f, now - _menuCloseTime) / StarFadeOutTime));
        float starAlpha = starFader * starFadeOut;

        // Star pulse
        float starPulse = (Mathf.Sin(Time.realtimeSinceStartup * StarPulseFrequency) * 0.5f + 0.5f) * (StarPulseMax - StarPulseMin) + StarPulseMin;
        // The sine of time times StarPulseFrequency is mapped from -1..1 to 0..1 and then to
        // 0.25..1 before being scaled by the fade alpha.
        _starVisibility = starPulse * starAlpha;

        // Background Fade
        float backgroundFader = Mathf.Clamp01((Mathf.Max(0f, now - _menuOpenTime - FadeDelay) / FadeInTime));
        float backgroundFadeOut = float.IsInfinity(_menuCloseTime) ? 1f : 1f - Mathf.Clamp01((Mathf.Max(0f, now - _menuCloseTime) / FadeOutTime));
        float backgroundAlpha = backgroundFader * backgroundFadeOut;
        _fadeVisibility = backgroundAlpha;

        // Text fade
        float textFader = Mathf.Clamp01((Mathf.Max(0f, now - _menuOpenTime - TextDelay) / TextFadeInTime));
        float textFadeOut = float.IsInfinity(_menuCloseTime) ? 1f : 1f - Mathf.Clamp01((Mathf.Max(0f, now - _menuCloseTime) / TextFadeOutTime));
        float textAlpha = textFader * textFadeOut;
        _notifyVisibility = textAlpha;

        // The menu pops only after Complete and only when all three alphas are zero. A menu
        // completed before any layer appeared, under 2 s, pops on its next update.
        if (backgroundAlpha + starAlpha + textAlpha == 0f && _menuCloseTime < now)
        {
            MM.Get._menuManager.PopMenu(this);
            return;
        }
    }

    public override void Render()
    {
        // The global GUI color is saved here and restored at the end, so the star tint does not
        // carry into later drawing.
        Color oldColor = PidGUI.color;

        // Background Fade
        if (_fadeVisibility > 0f)
        {
            Color backgroundColor = BackgroundColor;
            backgroundColor.a *= _fadeVisibility;
            PidGUI.DrawRect(PidGUI.ScreenArea, backgroundColor);
        }

        // Star
        if (_starVisibility > 0f)
        {
            Color starColor = Color.white;
            starColor.a = _starVisibility;
            PidGUI.color = starColor;
            PidGUI.DrawTexture(StarLocation, _starTexture);
        }

        // Render text
        if (_notifyVisibility > 0f)
        {
            // Resets the tint left by the star, so only the text element's own alpha affects the
            // text.
            PidGUI.color = Color.white;
            // Render Menu Text
            Color textColor = PidGUI.TextColor;
            textColor.a *= _notifyVisibility;
            _nodeNotification.Tint = textColor;
            _nodeNotification.Render();
        }

        PidGUI.color = oldColor;
    }
}
