/*
 * Runs the front-end menus of a Unity game. MainMenu holds four nested menus, all built on
 * MainMenuBase: a splash/title screen, a settings menu, a challenge-level picker and a
 * help-and-options list. The splash screen waits for an OK press, signs that player in, and then
 * fades to MainMenu. MainMenu opens the other menus or pushes confirmation and busy dialogs
 * through MM.Get._menuManager, and continues in callbacks once each async load, save, sign-in or
 * data fetch finishes. Each settings change is written straight away with SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class MainMenu : MainMenuBase
{
	public class SplashMenu : MainMenuBase
	{
		/// <summary>
		/// Drawn only when Start found the main menu level already loaded; otherwise it stays null
		/// and Render skips it.
		/// </summary>
		PidUITextureRect _background = null;

		/// <summary>
		/// True until a user is chosen, so only one sign-in is ever started from this screen.
		/// </summary>
		bool _waitForInput = false;
		/// <summary>
		/// Set once _timer reaches zero; gates both the OK press and the press-start pulse.
		/// </summary>
		bool _inputEnabled = false;
		SimpleBusyMenu _busy = null;

		PidUITextElement _pressToStart = null;
		PidUITextElement _pleaseWait = null;
		PidUITextElement _copyright = null;

		float _alpha = 0.0f;
		/// <summary>
		/// Drives the sine pulse of the press-start prompt; it only advances while input is
		/// enabled.
		/// </summary>
		float _pressToStartTintTimer = 0.0f;
		/// <summary>
		/// Counts down from 0.5. Input opens when it reaches zero, and its negative value then
		/// fades in the press-start prompt.
		/// </summary>
		float _timer = 0.0f;
		/// <summary>
		/// Alpha for the PS3 please-wait line; it climbs from 0 to 1 over one second of dt.
		/// </summary>
		float _pleaseWaitTimer = 0.0f;

		public SplashMenu()
		{
		}

		protected override void Start()
		{
			// Attract mode stays on for the whole splash screen; OnLoggedIn turns it off.
			MM.Get._controllerManager.AttractMode = true;

			AppearTime = 1.0f;
			_pressToStartTintTimer = -AppearTime;

			// The title image is read off the main menu level's script. It is built only when no
			// level load is in progress and the current level matches that name, because
			// GameObject.Find would otherwise find nothing.
			if (!MM.Get._levelManager.IsLoadingLevel)
			{
				if (MM.Get._levelManager.CurrentLevel == "Level_0_0_0_MainMenu")
				{
					_background = new PidUITextureRect(GameObject.Find("Level_0_0_0_MainMenu").
						GetComponent<MainMenuLevelScript>()._pidTitleSplash, Color.white, PidGUI.ScreenArea);
				}
			}

			// Takes PidGUI's background colour with alpha forced to zero.
			BackgroundColor = new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g,
				PidGUI.BackgroundColor.b, 0);

			// All three text elements start with zero alpha; VisibleUpdate sets their real tints
			// every frame.
			_pressToStart = new PidUITextElement(new TextBoxFormatter(Localize.Get("press_start", Localize.Type.Menu),
				MM.Get._menuManager.GetStyle("medium italic"), Vector2.one * 0.4f, 700, 200, 500, 3.0f),
				new Color(1, 1, 1, 0), Vector2.zero);

			_pleaseWait = new PidUITextElement(new TextBoxFormatter(Localize.Get("info_please_wait", Localize.Type.System).ToLower(),
				MM.Get._menuManager.GetStyle("medium italic"), Vector2.one * 0.4f, 700, 200, 500, 3.0f),
				new Color(1, 1, 1, 0), Vector2.zero);

			// Each text line gets its own bottom-compressed, centred arranger. Press-start and
			// please-wait both get the same 75-unit offset, so they sit in one spot and are told
			// apart by their tints.
			PidUIVerticalArranger arranger = this.RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 30, 
				PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_BOTTOM));

			arranger.AddElement<PidUITextElement>(_pressToStart);
			arranger.Position -= Vector2.up * 75.0f;

			arranger = this.RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 30,
				PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_BOTTOM));

			arranger.AddElement<PidUITextElement>(_pleaseWait);
			arranger.Position -= Vector2.up * 75.0f;

			_copyright = new PidUITextElement(new TextBoxFormatter(
				Localize.Get("copyright_notice", Localize.Type.Menu),
				MM.Get._menuManager.GetStyle("medium italic"), Vector2.one * 0.4f, 700, 200, 500, 3.0f),
				new Color32(0x4D, 0x4D, 0x66, 0x00), Vector2.zero);

			arranger = this.RegisterElement<PidUIVerticalArranger>(new PidUIVerticalArranger(PidGUI.UIArea, 30, 
				PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_BOTTOM));

			arranger.AddElement<PidUITextElement>(_copyright);

			_waitForInput = true;
			_inputEnabled = false;

			// These final values override the earlier tint-timer setting. Input opens after 0.5
			// seconds of counted time, provided the PS3 pause allows it.
			_timer = 0.5f;
			_pressToStartTintTimer = 0.0f;
			_pleaseWaitTimer = 0.0f;
		}

		public override void Render()
		{
			if (_background != null)
			{
				// Fade comes from MainMenuBase, so the title image fades with the menu itself.
				_background.Tint = new Color(1, 1, 1, Fade);
				_background.Render();
			}

			base.Render();
		}

		/// <summary>
		/// NaN means no frame has been timed yet; the first VisibleUpdate seeds it so that first
		/// frame's dt is zero.
		/// </summary>
		float _last = float.NaN;

		protected override void VisibleUpdate(Controller c)
		{
			// If the game was reset while we're in the movie, or before the menu even loaded;
			// make sure we log out the default controller always
			MM.Get._userManager.LogOutUser(0);
			// Runs every visible frame, so any user still signed in is signed out while the title
			// is up.
			MM.Get._userManager.LogOutUser(1);

			if(float.IsNaN(_last))
			{
				_last = Time.realtimeSinceStartup;
			}

			// Real time is used and each step is capped at 0.1 s. A 2-second hitch therefore
			// advances every timer by only 0.1 s, so nothing jumps.
			float dt = Mathf.Min(Time.realtimeSinceStartup - _last, 0.1f);

            if (_inputEnabled)
            {
                _pressToStartTintTimer += dt;
			}

			_last = Time.realtimeSinceStartup;

			// Special case for ps3: Don't decrement the timer if we're supposed to be checking
			// if the trial is in process (past 30 seconds)
			bool timerPauseCase = false;
			// On PS3 the countdown is held until KnowIfTrialHack reports true and 35 seconds have
			// passed since KnowIfTrialTimestampHack. Input stays locked and please-wait stays
			// visible until then.
			if(Platform.IsPs3())
			{
				// Don't decrement the timer for a bit because we're still checking trial status
				if (MM.Get._userManager.KnowIfTrialHack() == false || 
					Time.realtimeSinceStartup - MM.Get._userManager.KnowIfTrialTimestampHack() < 35.0f)
				{
					timerPauseCase = true;
				}
			}

			if (timerPauseCase == false)
			{
				_timer -= dt;
			}

			if (!_inputEnabled && _timer <= 0.0f)
			{
				_inputEnabled = true;
			}

			// MoveTowards stops at 1, so _alpha never overshoots.
			_alpha = Mathf.MoveTowards(_alpha, 1.0f, dt * 0.5f);

			// Pulse colour: sine of timer×1.5 is mapped to 0..1 and then to a blend from 1 down to
			// 0.15 toward white. At timer 0, sin 0 gives 0.5, so the blend is 0.575. One full
			// cycle takes about 4.19 s.
			Color t = Color.Lerp(PidGUI.BackgroundColor, Color.white,
				Mathf.Lerp(1.0f, 0.15f, (Mathf.Sin(Mathf.Max(0.0f, _pressToStartTintTimer) * 1.5f) + 1.0f) * 0.5f));
			t.a = _alpha;

			// Fades the prompt in as _timer goes negative. At _timer −0.75 the factor is 0.5; at
			// −1.5, two seconds after Start with no pause, the prompt is fully shown.
			_pressToStart.Tint = Color.Lerp(Color.clear, t, Mathf.Clamp01(Mathf.Max(0.0f, -_timer) / 1.5f));

			if(Platform.IsPs3())
			{
				// Flicker swings between 0.35 and 1.05. Color.Lerp clamps its factor, so the top
				// of the swing simply shows full strength.
				float flicker = Mathf.Sin(Time.realtimeSinceStartup * 1.5f) * 0.35f + 0.7f;

				// Visible while _timer is above zero and fades out as it falls below 0.375. For
				// example, _timer 0.1875 gives 0.375/0.75 = 0.5 before flicker. On other platforms
				// this tint keeps alpha zero.
				_pleaseWait.Tint = Color.Lerp(Color.clear, new Color(1, 1, 1, _pleaseWaitTimer),
					Mathf.Clamp01(Mathf.Max(0.0f, _timer * 2.0f) / 0.75f) * flicker);
				_pleaseWaitTimer = Mathf.Clamp01(_pleaseWaitTimer + dt);
			}

			// Same grey as in Start, with alpha following _alpha scaled to 0–255.
			_copyright.Tint = new Color32(0x4D, 0x4D, 0x66, (byte)(_alpha * 255.0f));

            // On PC the cancel button offers to quit the application from the title screen.
            if ((Platform.IsPc() && c.GetButtonDown(InputLayout.Button.CANCEL)))
            {
                MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("warning_sure_quit_game", Localize.Type.System),
                        MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)),
						new MenuManager.MenuCloseDelegate(OnQuitGameConfirmation));
            }

            // Only controller 0 is checked for OK, and only once the countdown has opened input
            // and no user has been chosen yet.
            if (_waitForInput && _inputEnabled)
            {
                VirtualController c1 = MM.Get._controllerManager.GetController(0);
                if (c1.GetButtonDown(InputLayout.Button.OK))
                {
                    if (Platform.IsPc())
                    {
                        // On PC sign-in uses the custom controller for slot 0 rather than the
                        // device that was pressed.
                        OnUserChosen(0, MM.Get._controllerManager.GetCustomController(0));
                    }
                    else
                    {
                        Controller c2 = c1.GetLatestController();
                        // On other platforms the physical device that was last used is signed in.
                        // A hardware ID of −1 is skipped, so the press is ignored.
                        if (c2.GetHardwareID() != -1)
                        {
                            OnUserChosen(0, c2);
                        }
                    }
                }
            }

			base.VisibleUpdate(c);
		}

		private void OnQuitGameConfirmation(MenuBase dialog)
		{
			// The close delegate receives a MenuBase; anything that is not a confirmation dialog
			// is ignored.
			SimpleConfirmationMenu dlg = dialog as SimpleConfirmationMenu;
			if (dlg == null) { return; }
			if (dlg._result)
			{
				// The application quits only after LeaveLevel calls back.
				MM.Get.LeaveLevel(OnQuitGameLeftLevel);
			}
		}

		private void OnQuitGameLeftLevel()
		{
			Application.Quit();
		}

		private void OnUserChosen(int User, Controller c)
		{
            // Clears the flag first so later OK presses cannot start a second sign-in. The busy
            // dialog stays up until OnLoggedIn completes it.
            _waitForInput = false;
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);

			MM.Get._userManager.LogInUser(User, c, OnUserSignedIn);
		}

		private void OnUserSignedIn(int playerIndex, UserManager.LoginProgress signedIn)
		{
			switch (signedIn)
			{
				// LoggedIn continues to the main menu. Cancelled tells the user a profile is
				// needed and then resets. LoggedOut resets the game straight away.
				case UserManager.LoginProgress.LoggedIn:
				{
					OnLoggedIn();
					break;
				}
				case UserManager.LoginProgress.Cancelled:
				{
					MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("warning_requires_profile")),
						new MenuManager.MenuCloseDelegate(OnLogoutRequiredNotified));
					break;
				}
				case UserManager.LoginProgress.LoggedOut:
				{
					// PC Special handler; the user logged out, and we're not initiating the logout, so we need to
					// show them a message saying the game will reset
					// PS3 was's an issue; when enabling the ability to sign out via any controller.
					// I know this is "horrible" but it's the only way we can get the same intended effect.
					if(MM.Get._userManager.ExplicitLogOut == false)
					{
						// When ExplicitLogOut is false, the reset is given the sign-in-change
						// warning callback so the user is told why the game restarted.
						MM.Get.ResetGame(UserManager.OnResetGameShowSignInChangeWarning);
					}
					else
					{
						MM.Get.ResetGame();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Order matters: MM.Get.Start runs before attract mode is switched off, then the busy
		/// dialog from OnUserChosen is closed, then the menu fades to a fresh MainMenu.
		/// </summary>
		private void OnLoggedIn()
		{
			MM.Get.Start();
			MM.Get._controllerManager.AttractMode = false;
			_busy.Complete();
			FadeToMenu(new MainMenu());
		}

		protected void OnLogoutRequiredNotified(MenuBase m)
		{
			// The user was notified that they needed to have a profile to play the game, to make sure
			// they don't start in a weird state we want to reset the game back to original state
			MM.Get.ResetGame();
		}

		protected override void OnCancelled(PidUIMenuButton button, Controller c)
		{
			// Not used.
		}
	}

    /// <summary>
    /// Options page. PC gets graphics quality, resolution, fullscreen and, outside a game,
    /// language; Xbox 360 gets two rumble toggles; every platform gets music and sound volume. Each
    /// pick opens a MultiOptionMenu whose close handler applies the value and saves settings.
    /// </summary>
    public class SettingsMenu : MainMenuBase
    {
        public SettingsMenu() { }
        protected override void Start()
        {
            PidUIHorizontalSelection h = this.RegisterElement<PidUIHorizontalSelection>(CreateDefaultHorizontalMenu());

            if (Platform.IsPc())
            {
                h.AddButton(MainMenuBase.GetString("item_setting_graphic_quality", Localize.Type.Menu), OnQuality);
                h.AddButton(MainMenuBase.GetString("item_setting_resolution", Localize.Type.Menu), OnResolution);
                h.AddButton(MainMenuBase.GetString("item_setting_fullscreen", Localize.Type.Menu), OnFullscreen);
				// Language is offered only outside a game, because choosing one resets the whole
				// game.
				if (!MM.Get.InGameState())
				{
					h.AddButton(MainMenuBase.GetString("item_language", Localize.Type.Menu), OnLanguage);
				}
            }
            else if (Platform.IsXbox360())
            {
                // The third argument becomes the button's Custom value, and OnVibration reads it
                // as the rumble slot, 0 or 1.
                h.AddButton(MainMenuBase.GetString("item_rumble_1", Localize.Type.Menu), OnVibration, 0);
                h.AddButton(MainMenuBase.GetString("item_rumble_2", Localize.Type.Menu), OnVibration, 1);
            }
            h.AddButton(MainMenuBase.GetString("item_music", Localize.Type.Menu), OnMusic);
            h.AddButton(MainMenuBase.GetString("item_sound", Localize.Type.Menu), OnSound);
        }

        public void OnQuality(PidUIMenuButton b, Controller c)
        {
            List<string> qualityOptions = new List<string>();
            // Option labels are built in QualitySettings.names order, so each label's index equals
            // a quality level index. Any name other than LOW, MEDIUM or HIGH throws before the
            // menu opens.
            foreach (string qual in QualitySettings.names)
            {
                if (qual == "LOW")
                {
                    qualityOptions.Add(MainMenuBase.GetString("item_quality_low", Localize.Type.Menu));
                }
                else if (qual == "MEDIUM")
                {
                    qualityOptions.Add(MainMenuBase.GetString("item_quality_medium", Localize.Type.Menu));
                }
                else if (qual == "HIGH")
                {
                    qualityOptions.Add(MainMenuBase.GetString("item_quality_high", Localize.Type.Menu));
                }
                else
                {
                    throw new Exception("Unknown quality level!");
                }
            }
            MultiOptionMenu m = new MultiOptionMenu(MainMenuBase.GetString("item_setting_graphic_quality", Localize.Type.Menu), 
                    qualityOptions.ToArray(), true);
            // Preselects the current level, which works because of the index match above.
            m.SetStartResult(QualitySettings.GetQualityLevel());
            MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnQualitySelected));
        }

        public void OnQualitySelected(MenuBase mb)
        {
            MultiOptionMenu m = (MultiOptionMenu)mb;
            // Cancel leaves every setting as it was; each handler below follows the same rule.
            if (m._cancelled) { return; }

            // The second argument lets Unity apply costly changes such as anti-aliasing at once.
            QualitySettings.SetQualityLevel(m._result, true);
            MM.Get._savegameManager.SaveSettings();
        }

        public void OnResolution(PidUIMenuButton b, Controller c)
        {
            List<string> res = new List<string>();
            List<Resolution> resValues = new List<Resolution>();
			int idx = 0;
            // Only modes at least 800 pixels wide are listed. resValues stays index-aligned with
            // the labels so the chosen index maps back to a Resolution.
            for (int i = 0; i < Screen.resolutions.Length; ++i)
            {
				if(Screen.resolutions[i].width >= 800)
				{
					res.Add(Screen.resolutions[i].width + "x" + Screen.resolutions[i].height);
					resValues.Add(Screen.resolutions[i]);
				}
            }

			// Compare it to find current!
			for(int i = 0; i < resValues.Count; ++i)
			{
				// Picks the last listed mode matching the desktop resolution; if none matches,
				// index 0 is preselected.
				if(resValues[i].width == Screen.currentResolution.width &&
					resValues[i].height == Screen.currentResolution.height)
				{
					idx = i;
				}
			}

			// In windowed mode the current window size wins over the desktop match. For example,
			// with 800x600, 1024x768 and 1920x1080 listed and a 1024x768 window, index 1 is
			// preselected.
			if(Screen.fullScreen == false)
			{
				for(int i = 0; i < resValues.Count; ++i)
				{
					if(resValues[i].width == Screen.width &&
						resValues[i].height == Screen.height)
					{
						idx = i;
					}
				}
			}

            string[] resItems = res.ToArray();
            MultiOptionMenu m = new MultiOptionMenu(MainMenuBase.GetString("item_setting_resolution", Localize.Type.Menu), 
                    resItems, true);
            // The filtered list rides along with the dialog so OnResolutionSelected can index it
            // with _result.
            m._customData = resValues;
			m.SetStartResult(idx);
            MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnResolutionSelected));
        }

        public void OnResolutionSelected(MenuBase mb)
        {
            MultiOptionMenu m = (MultiOptionMenu)mb;
            if (m._cancelled) { return; }

            List<Resolution> r = (List<Resolution>)m._customData;
            // Keeps the current fullscreen state and changes only the size.
            Screen.SetResolution(r[m._result].width, r[m._result].height, Screen.fullScreen);
            MM.Get._savegameManager.SaveSettings();
        }

        public void OnVibration(PidUIMenuButton b, Controller c)
        {
            int vibrationControl = (int)b.Custom;
            MultiOptionMenu m = new MultiOptionMenu(
                    MainMenuBase.GetString((vibrationControl == 1 ? "item_rumble_2" : "item_rumble_1"), Localize.Type.Menu),
                new string[] { MainMenuBase.GetString("item_on"), MainMenuBase.GetString("item_off") }, true);
            // Option 0 means on and option 1 means off, so an enabled slot preselects 0.
            m.SetStartResult(MM.Get._controllerManager.GetVibrationEnabled(vibrationControl) ? 0 : 1);
            // Stores the rumble slot so the close handler knows which controller setting to
            // change.
            m._customData = vibrationControl;
            MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnVibrationSelected));
        }

        public void OnVibrationSelected(MenuBase mb)
        {
            MultiOptionMenu m = (MultiOptionMenu)mb;
            if (m._cancelled) { return; }
            int i = (int)m._customData;
            MM.Get._controllerManager.SetVibrationEnabled(i, (m._result == 0 ? true : false));
            MM.Get._savegameManager.SaveSettings();
        }

        public void OnFullscreen(PidUIMenuButton b, Controller c)
        {
            MultiOptionMenu m = new MultiOptionMenu(
                MainMenuBase.GetString("item_setting_fullscreen", Localize.Type.Menu),
                    new string[] { MainMenuBase.GetString("item_windowed"), MainMenuBase.GetString("item_fullscreen") }, true);
            // Index 0 is windowed and index 1 is fullscreen, matching the label order above.
            m.SetStartResult(Screen.fullScreen ? 1 : 0);
            MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnFullscreenSelected));
        }

        public void OnFullscreenSelected(MenuBase mb)
        {
            MultiOptionMenu m = (MultiOptionMenu)mb;
            if (m._cancelled) { return; }
            Screen.fullScreen = (m._result == 1 ? true : false);
            MM.Get._savegameManager.SaveSettings();
        }

        public void OnMusic(PidUIMenuButton b, Controller c)
        {
            MultiOptionMenu m = new MultiOptionMenu(MainMenuBase.GetString("item_music", Localize.Type.Menu), new string[11]
                    { "0", "10", "20", "30", "40", "50", "60", "70", "80", "90", "100" }, true);
            // Maps volume 0–1 to ten-percent steps, rounding to the nearest. 0.74 gives 7.9, which
            // truncates to 7 and shows "70"; 0.75 gives 8 and shows "80".
            m.SetStartResult((int)(MM.Get._audioManager.MusicVolume * 10.0f + 0.5f));
            MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnMusicSelected));
        }

        public void OnMusicSelected(MenuBase mb)
        {
            MultiOptionMenu m = (MultiOptionMenu)mb;
            if (m._cancelled) { return; }
            // The inverse of the mapping above; index 3 becomes 0.3.
            MM.Get._audioManager.MusicVolume = ((float)(m._result) / 10.0f );
            MM.Get._savegameManager.SaveSettings();
        }

        public void OnSound(PidUIMenuButton b, Controller c)
        {
            MultiOptionMenu m = new MultiOptionMenu(MainMenuBase.GetString("item_sound", Localize.Type.Menu), new string[11]
                    { "0", "10", "20", "30", "40", "50", "60", "70", "80", "90", "100" }, true);
            m.SetStartResult((int)(MM.Get._audioManager.SoundVolume * 10.0f + 0.5f));
            MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnSoundSelected));
        }

        public void OnSoundSelected(MenuBase mb)
        {
            MultiOptionMenu m = (MultiOptionMenu)mb;
            if (m._cancelled) { return; }
            MM.Get._audioManager.SoundVolume = ((float)(m._result) / 10.0f);
            MM.Get._savegameManager.SaveSettings();
        }

		/// <summary>
		/// Key for each language's display name, looked up by the same index as
		/// Localize.SupportedLanguages. The supported list therefore can have no more than these
		/// six entries.
		/// </summary>
		private readonly string[] _languageNames = {
				"lang_english",
				"lang_french",
				"lang_italian",
				"lang_german",
				"lang_spanish",
				"lang_japanese",
			};

		public void OnLanguage(PidUIMenuButton b, Controller c)
		{
			string[] langName = new string[Localize.SupportedLanguages.Count];
			for (int i = 0; i < langName.Length; ++i)
			{
                // hack -- only REALLY should we need to pull in "names" in every language; we don't
                // want to show a russian/icelandic/german person language XYZ, rather we want them
                // to see their own language, so it doesn't need to be localized at all.
                // However, since our localization system doens't support right-to-left languages, we
                // must add them in manually.
                langName[i] = MainMenuBase.GetString(_languageNames[i], Localize.Type.System);
			}
			MultiOptionMenu m = new MultiOptionMenu(
				MainMenuBase.GetString("item_language", Localize.Type.Menu), langName, true);

			// A saved LANGUAGE preference overrides the active Localize.language for the
			// preselection.
			int startingLang = (int)Localize.language;
            if (PidPlayerPrefs.Get.HasKeyInt("LANGUAGE"))
			{
                startingLang = PidPlayerPrefs.Get.GetInt("LANGUAGE");
			}

            // Falls back to the first entry when the starting language is not in the supported
            // list.
            m.SetStartResult(0);
			for (int i = 0; i < Localize.SupportedLanguages.Count; ++i)
			{
				if (startingLang == (int)Localize.SupportedLanguages[i])
				{
					m.SetStartResult(i);
					break;
				}
			}

			MM.Get._menuManager.PushMenu(m, new MenuManager.MenuCloseDelegate(OnLanguageSelected));
		}

		public void OnLanguageSelected(MenuBase mb)
		{
			MultiOptionMenu m = (MultiOptionMenu)mb;
			if (m._cancelled)
			{
				return;
			}

			Localize.language = Localize.SupportedLanguages[m._result];
			MM.Get._savegameManager.SaveSettings();
			// Settings are saved before the reset, so the new language survives it.
			MM.Get.ResetGame();
		}

        protected override void OnCancelled(PidUIMenuButton button, Controller c)
        {
            // Saves on back-out as well as on each pick, then lets the base handle closing.
            MM.Get._savegameManager.SaveSettings();
            base.OnCancelled(button, c);
        }

		protected override void VisibleUpdate(Controller c)
		{
			// In a game, the menu button saves and fades to no menu. In that case the base update
			// is skipped for this frame.
			if (_inGame && c.GetButtonDown(InputLayout.Button.MENU))
			{
				MM.Get._savegameManager.SaveSettings();
				FadeToMenu(null);
			}
			else
			{
				base.VisibleUpdate(c);
			}
		}
    }

    /// <summary>
    /// Debug picker for challenge rooms. The first level shows one button per group, and each
    /// group's level names are handed on as button data.
    /// </summary>
    public class ChallengeLevelSelect : MainMenuBase
    {
        /// <summary>
        /// Nine groups of nine level names. Each name is what StartChallengeGame receives.
        /// </summary>
        private static readonly Dictionary<string, string[]> Levels = new Dictionary<string, string[]>()
        {
            { "01", new string[] { "01_01", "01_02", "01_03", "01_04", "01_05", "01_06", "01_07", "01_08", "01_09" } },
            { "02", new string[] { "02_01", "02_02", "02_03", "02_04", "02_05", "02_06", "02_07", "02_08", "02_09" } },
            { "03", new string[] { "03_01", "03_02", "03_03", "03_04", "03_05", "03_06", "03_07", "03_08", "03_09" } },
            { "04", new string[] { "04_01", "04_02", "04_03", "04_04", "04_05", "04_06", "04_07", "04_08", "04_09" } },
            { "05", new string[] { "05_01", "05_02", "05_03", "05_04", "05_05", "05_06", "05_07", "05_08", "05_09" } },
            { "06", new string[] { "06_01", "06_02", "06_03", "06_04", "06_05", "06_06", "06_07", "06_08", "06_09" } },
            { "07", new string[] { "07_01", "07_02", "07_03", "07_04", "07_05", "07_06", "07_07", "07_08", "07_09" } },
            { "08", new string[] { "08_01", "08_02", "08_03", "08_04", "08_05", "08_06", "08_07", "08_08", "08_09" } },
            { "09", new string[] { "09_01", "09_02", "09_03", "09_04", "09_05", "09_06", "09_07", "09_08", "09_09" } },
        };

        public ChallengeLevelSelect() { }
        protected override void Start()
        {
            PidUIHorizontalSelection h = this.RegisterElement<PidUIHorizontalSelection>(CreateDefaultHorizontalMenu());
            foreach (KeyValuePair<string, string[]> keyval in Levels)
            {
                h.AddButton(keyval.Key, OnChallengeRooms, keyval.Value);
            }
        }

        private void OnChallengeRooms(PidUIMenuButton b, Controller c)
        {
            // A one-entry array loads at once. Longer arrays open a picker whose _customData keeps
            // the array so OnMenuComplete can map the picked index back to a name.
            string[] levels = (string[])b.Custom;
            if (levels.Length == 1)
            {
                LoadLevel(levels[0]);
            }
            else
            {
                MultiOptionMenu m = new MultiOptionMenu("Select a level!", levels);
                m._customData = levels;
                MM.Get._menuManager.PushMenu(m, -1, new MenuManager.MenuCloseDelegate(OnMenuComplete));
            }
        }

		private void OnLevelSelect(PidUIMenuButton b, Controller c)
		{
			string[] levels = (string[])b.Custom;
			if (levels.Length == 1)
			{
				LoadLevel(levels[0]);
			}
			else
			{
				MultiOptionMenu m = new MultiOptionMenu("Select a level!", levels);
				m._customData = levels;
				MM.Get._menuManager.PushMenu(m, -1, new MenuManager.MenuCloseDelegate(OnMenuComplete));
			}
		}

        /// <summary>
        /// Starts the challenge as the BOY play mode and then removes this picker from the menu
        /// stack.
        /// </summary>
        private void LoadLevel(string s)
        {
            Debug.Log(s);
            MM.Get._savegameManager.StartChallengeGame(GameManager.PlayMode.BOY, s);
            MM.Get._menuManager.PopMenu(this);
        }

        private void OnMenuComplete(MenuBase m)
        {
            MultiOptionMenu mbm = (MultiOptionMenu)m;
            string[] levels = (string[])mbm._customData;
            if (!mbm._cancelled)
            {
                LoadLevel(levels[mbm._result]);
            }
        }
    }

    /// <summary>
    /// Lists controls, settings, credits and how-to-play. Each button carries a ready-built menu
    /// that OnDefault opens.
    /// </summary>
    public class HelpAndOptionsMenu : MainMenuBase
    {
        public HelpAndOptionsMenu() { }
        protected override void Start()
        {
            PidUIHorizontalSelection h = this.RegisterElement<PidUIHorizontalSelection>(CreateDefaultHorizontalMenu());
            // Consoles, or the override flag, get one shared controls page; otherwise each of the
            // two players gets a separate page.
            if (Platform.IsPs3() || Platform.IsXbox360() || EditorInterface.Get._overrideStartGame)
            {
                h.AddButton(MainMenuBase.GetString("item_helpoptions_controls", Localize.Type.Menu), OnDefault, new ControlsMenu());
            }
            else
            {
                h.AddButton(MainMenuBase.GetString("item_controls_p1", Localize.Type.Menu), OnDefault, new ControlsMenu(0));
                h.AddButton(MainMenuBase.GetString("item_controls_p2", Localize.Type.Menu), OnDefault, new ControlsMenu(1));
            }
            // PS3 gets no settings entry.
            if (!Platform.IsPs3())
            {
                h.AddButton(MainMenuBase.GetString("item_helpoptions_settings", Localize.Type.Menu), OnDefault, new SettingsMenu());
            }
            h.AddButton(MainMenuBase.GetString("item_helpoptions_credits", Localize.Type.Menu), OnDefault, new CreditsMenu(new RollingCreditsMenu()));
            h.AddButton(MainMenuBase.GetString("item_helpoptions_howto", Localize.Type.Menu), OnDefault, new HowToPlayMenu());
        }
    }

	public static bool SplashComplete = false;

	/// <summary>
	/// Set while trophies are still loading after the achievements button; Render polls it each
	/// frame.
	/// </summary>
	bool _waitingForTrophies = false;
	/// <summary>
	/// Counts save-slot metadata callbacks; the save-slot menu opens on the third one.
	/// </summary>
	int _numRetrieved = 0;
	SimpleBusyMenu _busy = new SimpleBusyMenu();
	/// <summary>
	/// One entry per save slot, indexed by the slot number from the callback, so slots must be 0 to
	/// 2.
	/// </summary>
	StateMetaData[] _meta = new StateMetaData[3];
    SavegameManager.LoadResult[] _result = new SavegameManager.LoadResult[3];

    protected override void Start()
    {
        // The button list depends on state. In a game it offers resume and restart, otherwise
        // start; the trial gets a buy entry; some platforms get leaderboards and achievements;
        // help is always present; the last entry quits or leaves the game.
        PidUIHorizontalSelection h = this.RegisterElement<PidUIHorizontalSelection>(CreateDefaultHorizontalMenu());
        PidUIMenuButton button = null;

		if (EditorInterface.Get._showDebug)
		{
			h.AddButton("(debug)", OnDefault, new DebugMenu());
		}

        if (MM.Get.InGameState())
        {
            // The resume or start button is kept so it can be given the first selection at the
            // end.
            button = h.AddButton(MainMenuBase.GetString("item_ingame_resume", Localize.Type.Menu), OnResumeGame);
            h.AddButton(MainMenuBase.GetString("ingame_restart_checkpoint", Localize.Type.Menu), OnRestartGame);
        }
        else
        {
            button = h.AddButton(MainMenuBase.GetString("item_start_game", Localize.Type.Menu), OnStartGame);
        }
        // The buy entry appears only in the trial, off PC, and when upsell is not hidden. The
        // debug challenge entry is shown only when buy is not.
        if (MM.Get._userManager.IsTrial() &&
            !Platform.IsPc() && !EditorInterface.Get._hideUpsell)
        {
            h.AddButton(MainMenuBase.GetString("item_buygame", Localize.Type.Menu), OnBuyGame);
        }
		else if (EditorInterface.Get._showDebug)
		{
			h.AddButton("challenge rooms", OnDefault, new ChallengeLevelSelect());
		}
        if (Platform.IsPs3() || Platform.IsXbox360() || Platform.IsSteam)
        {
            h.AddButton(MainMenuBase.GetString("item_leaderboards", Localize.Type.Menu), OnOpenLeaderboards);
            // A PS3 trial gets leaderboards but not achievements.
            if (!(MM.Get._userManager.IsTrial() && Platform.IsPs3()))
            {
                h.AddButton(MainMenuBase.GetString("item_achievements", Localize.Type.Menu), OnOpenAchievements);
            }
        }
        h.AddButton(MainMenuBase.GetString("item_helpoptions", Localize.Type.Menu), OnDefault, new HelpAndOptionsMenu());
        if (MM.Get.InGameState())
        {
            h.AddButton(MainMenuBase.GetString("item_ingame_quit", Localize.Type.Menu), OnToMainMenu);
        }
        else
        {
            if (!Platform.IsPs3())
            {
                h.AddButton(MainMenuBase.GetString("item_quit", Localize.Type.Menu), OnQuit);
            }
        }
        h.SetSelection(button, null);

        // A debug flag skips the menu entirely: it pops this menu and starts a debug game straight
        // away.
        if (EditorInterface.Get._skipMenu)
        {
            MM.Get._menuManager.PopMenu(this);
            MM.Get._savegameManager.StartDebugGame(GameManager.PlayMode.BOY);
        }
    }

	private void OnOpenAchievements(PidUIMenuButton b, Controller c)
	{
		// If trophies are already loaded, it opens them at once. Otherwise it shows a busy dialog,
		// starts loading, and leaves Render to finish the job.
		if (MM.Get._trophyManager.IsReady())
		{
			FadeToMenu(new TrophyMenu(MM.Get._trophyManager.Trophies));
		}
		else
		{
			_busy = new SimpleBusyMenu();
			MM.Get._menuManager.PushMenu(_busy);
			MM.Get._trophyManager.InitializeTrophies();
			_waitingForTrophies = true;
		}
	}

	public override void Render()
	{
		base.Render();

		// Polls each frame while waiting. Once trophies are ready it closes the busy dialog once,
		// opens the trophy menu and clears the flag, so this happens only once.
		if (_waitingForTrophies)
		{
			if (MM.Get._trophyManager.IsReady())
			{
				if (_busy != null)
				{
					_busy.Complete();
					_busy = null;
				}
				FadeToMenu(new TrophyMenu(MM.Get._trophyManager.Trophies));
				_waitingForTrophies = false;
			}
		}
		
		// Debug builds overlay build information from Version at a fixed position.
		if(EditorInterface.Get._showDebug)
		{
			PidGUI.Label(new Rect(980.0f, 620.0f, 300.0f, 100.0f),
				"app_ver: " + Version.app_ver +
				"\nsvn_date: " + Version.svn_date +
				"\nsvn_range: " + Version.svn_range +
				"\nsvn_rev: " + Version.svn_rev +
				"\nsvn_url: " + Version.svn_url +
				"\nunity_ver: " + Version.unity_version);
		}
	}

    private void OnOpenLeaderboards(PidUIMenuButton b, Controller c)
    {
        MenuController mc = c as MenuController;
        VirtualController vc = mc.Parent as VirtualController;
        int rc = MM.Get._menuManager.GetControllerUser(vc);
        // Needs user 0 signed in online. Otherwise only a notice is shown and no fetch starts.
        if (MM.Get._userManager.IsUserSignedIn(0, true))
        {
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            // The busy dialog stays up until OnLeaderboardReady runs.
            LeaderboardMenu.RetrieveRankData(0, 10, LeaderboardMenu.View.OVERALL, GameManager.Difficulty.Normal, GameManager.PlayMode.BOY,
                OnLeaderboardReady);
        }
        else
        {
            MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("warning_online_profile_required")));
        }
    }

    private void OnLeaderboardReady(LeaderboardMenu.RankDataSet data, LeaderboardMenu.Status status)
    {
        // The busy dialog closes for any status, but the leaderboard menu opens only on success.
        if (_busy != null)
        {
            _busy.Complete();
            _busy = null;
        }
        if (status == LeaderboardMenu.Status.SUCCESS)
        {
            FadeToMenu(new LeaderboardMenu(data));
        }
    }

    private void OnGameCreatedTrial(StateMetaData data, int slot)
    {
        // Trial path, second step: the slot chosen in SaveSlotMenu.NewGame is written with the new
        // metadata behind a busy dialog.
        _busy = new SimpleBusyMenu();
        MM.Get._menuManager.PushMenu(_busy);
        MM.Get._savegameManager.StartNewGameState(slot, data, OnGameSavedTrial);
    }

    private void OnGameSavedTrial(SavegameManager.SaveResult result, int slot)
    {
        _busy.Complete();
        _busy = null;
        if (result == SavegameManager.SaveResult.SAVE_SUCCESS)
        {
            // Subscribes before Complete so the state loads only after this menu has closed; the
            // handler then removes itself.
            OnCompleted += OnGameLoadedAndMenuClosedTrial;
            Complete();
        }
        else
        {
            MM.Get._menuManager.PushMenu(new SimpleNotificationMenu(MainMenuBase.GetString("error_loading_failure", Localize.Type.System)));
        }

    }

    private void OnNoSpaceCallback(MenuBase dialog)
    {
    }

    private void OnGameLoadedAndMenuClosedTrial(MenuBase m)
    {
        OnCompleted -= OnGameLoadedAndMenuClosedTrial;
        // Loads the DEFAULT state regardless of which slot was written.
        MM.Get._savegameManager.LoadGameState(SavegameManager.StateId.DEFAULT);
    }

    private void OnStartGame(PidUIMenuButton b, Controller c)
    {
        // A trial, or the override flag, skips slot selection and creates a new game straight away
        // through OnGameCreatedTrial.
        if (MM.Get._userManager.IsTrial() || EditorInterface.Get._overrideStartGame)
        {
            SaveSlotMenu.NewGame(-1, OnGameCreatedTrial);
        }
        else
        {
            // The full game fetches metadata for all slots. The counter is reset first so that
            // callbacks left from an earlier attempt do not count toward the three needed now.
            _numRetrieved = 0;
            _busy = new SimpleBusyMenu();
            MM.Get._menuManager.PushMenu(_busy);
            MM.Get._savegameManager.GetMetaData(OnGameMetaDataRetrieved);
        }
    }

    private void OnGameMetaDataRetrieved(SavegameManager.LoadResult result, StateMetaData meta, int slot)
    {
        _meta[slot] = meta;
        _result[slot] = result;
        _numRetrieved++;
        // The count goes up on every call, not on each new slot, so the menu opens after any three
        // callbacks.
        if (_numRetrieved == 3)
        {
            _numRetrieved = 0;
            if (_busy != null)
            {
                _busy.Complete();
                _busy = null;
            }
            FadeToMenu(new SaveSlotMenu(_meta, _result));
        }
    }

    private void OnChallengeRooms(PidUIMenuButton b, Controller c)
    {
        MM.Get._menuManager.PopMenu(this);
        MM.Get._savegameManager.StartChallengeGame(GameManager.PlayMode.BOY, "04_07");
    }

    private void OnBuyGame(PidUIMenuButton b, Controller c)
    {
        // A PS3 trial in a game asks for confirmation before buying, because buying loses
        // progress. Everywhere else the purchase starts at once for the device last used on
        // controller 0.
        if (MM.Get.InGameState() && Platform.IsPs3())
        {
            MenuBase confirm = new SimpleConfirmationMenu(MainMenuBase.GetString("warning_buy_lose_progress", Localize.Type.System),
                    MainMenuBase.GetString("ok", Localize.Type.General), MainMenuBase.GetString("cancel", Localize.Type.General));
            MM.Get._menuManager.PushMenu(confirm, new MenuManager.MenuCloseDelegate(OnBuyGameCallback));
        }
        else
        {
            int hid = MM.Get._controllerManager.GetController(0).GetLatestController().GetHardwareID();
            MM.Get._userManager.PurchaseGame(hid);
        }
    }

    private void OnBuyGameCallback(MenuBase dialog)
    {
        SimpleConfirmationMenu c = dialog as SimpleConfirmationMenu;
        if (c == null) { return; }
        if (c._result)
        {
            MM.Get._userManager.PurchaseGame();
        }
    }

    private void OnResumeGame(PidUIMenuButton b, Controller c)
    {
        Complete();
    }

    private void OnRestartGame(PidUIMenuButton b, Controller c)
    {
        MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("sure", Localize.Type.General),
                    MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)),
                new MenuManager.MenuCloseDelegate(OnRestartGameConfirmation));
    }

    private void OnRestartGameConfirmation(MenuBase dialog)
    {
        SimpleConfirmationMenu c = dialog as SimpleConfirmationMenu;
        if (c == null) { return; }
        if (c._result)
        {
            // Restarts only if the player is alive; the menu closes either way.
            if (MM.Get._playerManager.IsAlive())
            {
                MM.Get._gameManager.Restart();
            }
            Complete();
        }
    }

    private void OnToTitle(PidUIMenuButton b, Controller c)
    {
        MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("warning_sure_title_menu", Localize.Type.Menu),
                MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)), 
                new MenuManager.MenuCloseDelegate(OnLeaveMainMenuConfirmation));
    }

    private void OnToMainMenu(PidUIMenuButton b, Controller c)
    {
        MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("warning_sure_quit", Localize.Type.System),
                MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)),
            new MenuManager.MenuCloseDelegate(OnLeaveGameConfirmation));
    }

    private void OnQuit(PidUIMenuButton b, Controller c)
    {
        if (MM.Get._userManager.IsTrial() && !EditorInterface.Get._hideUpsell)
        {
            MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("warning_sure_quit_game", Localize.Type.System),
                MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)),
                new MenuManager.MenuCloseDelegate(OnLeaveGameConfirmation_Upsell));
        }
        else
        {
            MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("warning_sure_quit_game", Localize.Type.System),
                MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)), 
                new MenuManager.MenuCloseDelegate(OnQuitGameConfirmation));
        }
    }

    private void OnLeaveGameConfirmation(MenuBase dialog)
    {
        SimpleConfirmationMenu c = dialog as SimpleConfirmationMenu;
        if (c == null) { return; }
        if (c._result)
        {
            // Audio is cleared before leaving the game state, and this menu then completes.
            MM.Get._audioManager.Clear();
            MM.Get.LeaveGameState();
            Complete();
        }
    }

    private void OnLeaveGameConfirmation_Upsell(MenuBase dialog)
    {
        SimpleConfirmationMenu c = dialog as SimpleConfirmationMenu;
        if (c == null) { return; }
        if (c._result)
        {
            // In the trial, confirming quit shows the upsell menu instead of quitting.
            MM.Get._menuManager.PushMenu(new UpsellMenu());
        }
    }

    private void OnQuitGameConfirmation(MenuBase dialog)
    {
        SimpleConfirmationMenu c = dialog as SimpleConfirmationMenu;
        if (c == null) { return; }
        if (c._result)
        {
            MM.Get.LeaveLevel(OnQuitGameLeftLevel);
        }
    }

    private void OnQuitGameLeftLevel()
    {
        Application.Quit();
    }

    private void OnLeaveMainMenuConfirmation(MenuBase dialog)
    {
        SimpleConfirmationMenu c = dialog as SimpleConfirmationMenu;
        if (c == null) { return; }
        if (c._result)
        {
            // Going back to the title clears the hard unlock and signs out both users before this
            // menu completes.
            GameManager.SetHardUnlock(false);
            MM.Get._userManager.LogOutUser(1);
            MM.Get._userManager.LogOutUser(0);
            Complete();
        }
    }

    protected override void OnCancelled(PidUIMenuButton button, Controller c)
    {
        // Back in a game resumes play; at the title it asks before returning to the splash screen.
        if (MM.Get.InGameState())
        {
            Complete();
        }
        else
        {
            MM.Get._menuManager.PushMenu(new SimpleConfirmationMenu(MainMenuBase.GetString("warning_sure_title_menu", Localize.Type.Menu),
                        MainMenuBase.GetString("yes", Localize.Type.General), MainMenuBase.GetString("no", Localize.Type.General)),
                    new MenuManager.MenuCloseDelegate(OnLeaveMainMenuConfirmation));
        }
    }
}
