/*
 * Pages through five tutorial images with localized captions, one page per HowToPlayMenu instance.
 * The public constructor loads all textures once; each Previous or Next press builds a new
 * instance that shares that array, moves one index over and fades to it. Previous is copied along,
 * so Cancel on any page returns to the same menu. _right records the direction of travel so the
 * new page focuses the button on that side.
 */
using System;
using UnityEngine;

public class HowToPlayMenu : MainMenuBase {
	private static readonly string[] TexturePaths = new string[] {
		"Textures/Menu/HowToPlay0",
		"Textures/Menu/HowToPlay1",
		"Textures/Menu/HowToPlay2",
		"Textures/Menu/HowToPlay3",
		"Textures/Menu/HowToPlay4",
	};
    /// <summary>
    /// Index 2 joins two caption strings with a newline, so the five captions line up with the five
    /// texture paths.
    /// </summary>
    private static string[] ImageDescriptions ()
    {
        return new string[] {
			Localize.Get("how_to_play_0", Localize.Type.Tutorial),
			Localize.Get("how_to_play_1", Localize.Type.Tutorial),
			Localize.Get("how_to_play_2", Localize.Type.Tutorial) + '\n' + Localize.Get("how_to_play_3", Localize.Type.Tutorial),
			Localize.Get("how_to_play_4", Localize.Type.Tutorial),
			Localize.Get("how_to_play_5", Localize.Type.Tutorial),
		};
    }
	
	private bool _right;
	
	private Texture2D[] _loadedTextures;
	private int _currentTexture;
	
	/// <summary>
	/// Used only for page turns; reuses the textures already loaded instead of loading them again.
	/// </summary>
	private HowToPlayMenu (Texture2D[] loadedTextures, int i, bool right)
	{
		_loadedTextures = loadedTextures;
		_currentTexture = i;
		_right = right;
	}
	
	public HowToPlayMenu() {
		_loadedTextures = new Texture2D[TexturePaths.Length];
		for(int i = 0;i < TexturePaths.Length;i++) {
			_loadedTextures[i] = (Texture2D)Resources.Load(TexturePaths[i]);
		}
		_currentTexture = 0;
		_right = true;
	}
	
	protected override void Start ()
	{
		PidUIVerticalArranger arranger = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea, 30.0f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));
		
		
		arranger.AddElement(new PidUITextureRect(_loadedTextures[_currentTexture], Color.white, new Rect(0, 0, 256, 256)));
		
		arranger.AddElement(DefaultTextElement(ImageDescriptions()[_currentTexture], PidGUI.TextColor, false));
		
		PidUIHorizontalSelection selection = DefaultHorizontalMenu(0.7f);
		selection.OnCancelled += this.OnCancelled;
		PidUIMenuButton leftButton = selection.AddButton(Localize.Get("item_previous", Localize.Type.Menu), OnLeft);
		PidUIMenuButton rightButton = selection.AddButton(Localize.Get("item_next", Localize.Type.Menu), OnRight);
		// The button that would leave the range is disabled on the first and last pages.
		if(_currentTexture == 0)
			leftButton.Usable = false;
		if(_currentTexture == TexturePaths.Length - 1)
			rightButton.Usable = false;
		
		// Keeps focus on the button in the travel direction; on the last page the right button is
		// disabled, so focus falls back to the left one.
		if(_right && rightButton.Usable) {
			selection.SetSelection(rightButton, null);
		}else {
			selection.SetSelection(leftButton, null);
		}
		
		arranger.AddElement(selection);
	}
	
	public void OnLeft(PidUIMenuButton b, Controller c) {
		if(_currentTexture > 0){
			HowToPlayMenu h = new HowToPlayMenu (_loadedTextures, _currentTexture - 1, false);
			// Copying Previous keeps Cancel pointing at the menu that opened the first page, not
			// at the preceding page.
			h.Previous = this.Previous;
			FadeToMenu((MenuBase)h);
		}
	}
	
	public void OnRight(PidUIMenuButton b, Controller c) {
		if(_currentTexture < TexturePaths.Length - 1){ 
			HowToPlayMenu h = new HowToPlayMenu (_loadedTextures, _currentTexture + 1, true);
			h.Previous = this.Previous;
			FadeToMenu((MenuBase)h);
		}
	}
	
	protected override void VisibleUpdate(Controller c) {
		// Cancel fades back to Previous, and the return skips the base update for that frame.
		if(c.GetButtonDown(InputLayout.Button.CANCEL)) {
			FadeToMenu(this.Previous);
			return;
		}
		
		base.VisibleUpdate(c);
	}
}
