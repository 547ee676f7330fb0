/*
 * Draws a per-player backpack overlay and the always-on HUD in Unity's immediate-mode GUI, on a
 * 1280x720 coordinate space: a gold star counter, two equipped-item frames, a quest-item notice
 * and, in co-op, the sliding player numbers. Initialize must run before Update or Render, because
 * it stores the player and backpack and builds the styles, selection arrays, offset lists and text
 * elements. Update runs each frame on PidTimer's paused delta time. It handles open, close and
 * queue input, animates _xLerp, moves the grid selection, equips items and eases the counters.
 * Render reads those animated fields on Repaint events only. One HUD at a time owns the static
 * _activeHUD slot, and a second player's HUD can wait in that HUD's _hudInQueue until it closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HUD : MonoBehaviour
{
	/*****************
	 *   ATTRIBUTES  *
	 *****************/

	// (TEMPORARY) public HUD flags and constants
	public const int MAX_BODY_CHARACTERS = 48;
	public const int MAX_DESCRIPTION_CHARACTERS = 28;
	/// <summary>
	/// When true, Render skips the quest notice, and skips the star and equipment icons unless this
	/// HUD is the active one.
	/// </summary>
	public bool _hackHideHUD             = false;

	// Maximum alpha of the background fade.
	public float _fadeStrength           = 1.0f / 5.0f;

	// Internal fade value.
	private float _showHUDParam          = 0.0f;
	/// <summary>
	/// Target of _showHUDParam, set by SetVisible; Update moves _showHUDParam toward it at 2 per
	/// second, so a full fade takes 0.5 s.
	/// </summary>
	private float _showHUDParamTarget    = 1.0f;

	// Backpack HUD attributes.
	public const float GRID_Y_VALUE = 0.44f;
	/// <summary>
	/// Which backpack view is wanted: souvenirs when true, items when false; toggled by the
	/// souvenir button and copied to a queued HUD.
	/// </summary>
	private bool _displaySouvenirs       = false;
	/// <summary>
	/// True while this player has the backpack open; while it is true the game is paused.
	/// </summary>
	private bool _displayInventory       = false;
	/// <summary>
	/// Derived each Update: true whenever _xLerp is off the centre value _time * 0.5, including the
	/// close animation.
	/// </summary>
	private bool _inventoryVisible       = false;
	/// <summary>
	/// Text tint driver: Lerp(0, 2, _xLerp / _time), so 0 with items fully open, 1 when closed and
	/// 2 with souvenirs fully open.
	/// </summary>
	private float _souvenirAlpha         = 0.0f;
	private const float TargetWidth      = 1280.0f;
	private const float TargetHeight     = 720.0f;
	/// <summary>
	/// Grid width; Render rewrites it to 7 for items and to 6 while souvenirs draw, so Update's
	/// navigation uses the width left by the last Render.
	/// </summary>
	private int GRID_X                   = 7;
	private int GRID_Y                   = 2;
	/// <summary>
	/// Main view animation parameter: _time * 0.5 (0.75) is closed, 0 is the item grid fully open
	/// and _time (1.5) is the souvenir grid fully open.
	/// </summary>
	private float _xLerp                 = 1.5f;
	private float _blurSpread            = 3.0f;
	private float _speed                 = 1.0f;
	/// <summary>
	/// Rate multiplier used while _xLerp is still on the far side of the centre, so passing through
	/// the closed position runs twice as fast.
	/// </summary>
	private float _shrinkMod             = 2.0f;
	private float _time                  = 1.5f;
	/// <summary>
	/// Fraction of the half range over which slots shrink on close; 0.5 means slots vanish once
	/// _xLerp has moved 0.375 from its open end.
	/// </summary>
	private float _slotsOnTime           = 0.5f;
	private Backpack _backpack           = null;
	private PlayerBase _player           = null;
	/// <summary>
	/// Index into the item grid or the souvenir grid, depending on _displaySouvenirs; in both cases
	/// it is row * GRID_X + column.
	/// </summary>
	private int _currentSelectionIndex   = 0;
	/// <summary>
	/// Paused time of the last joystick step; a held stick repeats only after 0.15 s, and 0 means
	/// the next push reacts at once.
	/// </summary>
	private float _selectionTimestamp    = 0.0f;

	// HUD slots
	public ItemSlot[] _items             = null;
	/// <summary>
	/// Per-slot highlight amount from 0 to 1 for the 14 item slots; Render grows the selected frame
	/// from 158 to 200 by this factor.
	/// </summary>
	private float[] _selectionItemsFactors;

	// Souvenir slots
	public SouvenirSlot[] _souvenirs     = null;
	/// <summary>
	/// Same as the item factors, for the 12 souvenir slots (GRID_X - 1 columns at Initialize time).
	/// </summary>
	private float[] _selectionSouvenirsFactors;

	/*********************
	 *   HUD ELEMENTS    *
	 *********************/

	// Backpack HUD textures.
	public Texture2D _textureFade        = null;
	public Texture2D _textureFrame       = null;
	public Texture2D _textureFrameCut    = null;
	public Texture2D _textureFrameSelected = null;
	public Texture2D _textureFrameTag    = null;
	public Texture2D _textureFrameTagCut = null;
	public Texture2D _textureFrameTagSelected = null;
	public Texture2D _textureTag         = null;
	public Texture2D _textureTagSelected = null;
	public Texture2D _textureTagBig      = null;
	public Texture2D _textureTagBigSelected = null;
	public Texture2D _numberOne          = null;
	public Texture2D _numberOneGray      = null;
	public Texture2D _numberTwo          = null;
	public Texture2D _numberTwoGray      = null;
	/// <summary>
	/// Indexed by the equipped item's count, capped at 9, so it needs at least 10 entries.
	/// </summary>
	public Texture2D[] _numbers;

	// Gold star building blocks.
	public Texture2D _textureStar		= null;
	/// <summary>
	/// Displayed star count; it jumps up to the backpack's count but counts down at 50 per second.
	/// </summary>
	private float _starCount			= 0.0f;
	private float _starCountAlpha		= 0.0f;
	/// <summary>
	/// Countdown in seconds: the counter is fully visible while this is above 1 and fades out as it
	/// falls from 1 to 0.
	/// </summary>
	private float _starCountAlphaTarget	= 0.0f;
	private float _starCountTimer		= 0.0f;
	/// <summary>
	/// Pulse from 1 to 0 whenever the star count rises, drawn as sin(value * PI) to enlarge the
	/// icon from 50 to 65.
	/// </summary>
	private float _starCountAnimation	= 0.0f;

	// Equipped item icons.
	private float _equippedItemAlpha			= 0.0f;
	/// <summary>
	/// Pulse from 1 to 0 after equipping into the frame drawn first (i == 0), decaying at 8 per
	/// second.
	/// </summary>
	private float _mainIconSizeAnimation		= 0.0f;
	private float _secondaryIconSizeAnimation	= 0.0f;

	// Fonts
	public Font _fontItalicSmall         = null;
	public Font _fontItalicMedium        = null;
	public Font _fontItalicBig           = null;
	public Font _fontRegularBig          = null;

	// Glow textures.
	public Texture2D _glowTextLeft		 = null;
	public Texture2D _glowTextMiddle	 = null;
	public Texture2D _glowTextRight		 = null;

	// Styles
	private GUIStyle _styleItalicSmall;
	private GUIStyle _styleItalicMedium;
	private GUIStyle _styleItalicBig;
	private GUIStyle _styleRegularBig;
	private GUIStyle _styleStar;

	// Tutorial texts
	private static string _itemText;
	/// <summary>
	/// Localized prompts for the tutorial boxes, filled in Initialize; static, so every HUD
	/// instance shares the last values loaded.
	/// </summary>
	private static string _souvenirText;
	private DialogManager.DialogBox _itemTextBox;
	private DialogManager.DialogBox _souvenirTextBox;

	// For random icon orders
	private List<int> _souvenirOffsets = null;
	/// <summary>
	/// Shuffled 1-based ranks that stagger when each slot pops in; the item list has 15 entries for
	/// 14 slots, and the souvenir list has 12.
	/// </summary>
	private List<int> _itemOffsets = null;

	// Blur always on during backpack display.
	private PidBlur _pb                  = null;

	// Player reference
	[HideInInspector]
	public float _playerNumber = 0.0f;

	/// <summary>
	/// Slide-in amount of the co-op player number belonging to the HUD queued on this one; it rises
	/// to 1.1 while a queue exists.
	/// </summary>
	[HideInInspector]
	public float _queueNumber = 0.0f;

	/// <summary>
	/// Full-visibility alpha values for the tutorial boxes, captured in Initialize and scaled by
	/// _tutorialTextLerp every frame.
	/// </summary>
	private float _boxAlpha, _textAlpha, _shadowAlpha;
	/// <summary>
	/// Ranges from -1 to 1: positive shows the item prompt box while souvenirs are open, negative
	/// shows the souvenir prompt box while items are open.
	/// </summary>
	[HideInInspector]
	public float _tutorialTextLerp       = 0.0f;

	// Sounds
	public AudioClip _openSound 			= null;
	public AudioClip[] _flickSounds 		= null;
	public AudioClip[] _selectSounds 		= null;
	public AudioClip _closeSound			= null;
	public AudioClip _switchSound			= null;

	// Texts
	private PidUITextElement _headerText;
	private PidUITextElement _topText;
	private PidUITextElement _footerText;
	private PidUITextElement _bottomText;

	// For quest items.
	private float _usedQuestItemAlpha = 0.0f;
	/// <summary>
	/// Animation input for the notice's pop-in, from 0 to 1 at 3 per second; it restarts only when
	/// the notice was already gone.
	/// </summary>
	private float _usedQuestItemAnimParam = 0.0f;
	/// <summary>
	/// Texture name under Resources/Textures shown in the quest notice.
	/// </summary>
	private string _usedQuestItemName = string.Empty;

	/***********
	 *  ITEMS  *
	 ***********/
	[System.Serializable]
	public class ItemSlot
	{
		/// <summary>
		/// Serialized slot data; Render overwrites _normal and _isInfinite on quest slots each
		/// frame with the current quest texture and flag.
		/// </summary>
		public BackpackItem.Type _type;
		public Texture2D _normal;
		public Texture2D _black;
		public bool _questItem;

		/// <summary>
		/// Only meaningful for quest slots, where Render sets it from the backpack's quest data
		/// before the frame is chosen.
		/// </summary>
		[HideInInspector]
		public bool _isInfinite;

		[HideInInspector]
		public float _selectionFactor;
	}

	/**************
 	 *  SOUVENIRS *
 	 **************/
	[System.Serializable]
	public class SouvenirSlot
	{
		/// <summary>
		/// Backpack souvenir type looked up through GetSouvenirByType to decide whether _normal or
		/// _black is drawn.
		/// </summary>
		public BackpackSouvenir.Type _type;
		public Texture2D _normal;
		public Texture2D _black;

		[HideInInspector]
		public float _selectionFactor;
	}

	/// <summary>
	/// Shared by all HUD instances: the HUD whose backpack view is visible; Update sets it on open
	/// and clears it once _xLerp returns to centre.
	/// </summary>
	private static HUD _activeHUD = null;
	/// <summary>
	/// Set when this HUD takes the active slot and cleared after the close animation has brought
	/// _xLerp and the blur to rest.
	/// </summary>
	private bool _wasActive = false;
	/// <summary>
	/// HUD of the other player waiting to open its backpack after this one closes; its inventory
	/// press sets and clears it on this HUD.
	/// </summary>
	[HideInInspector]
	public HUD _hudInQueue = null;

	// Returns static reference of the current active HUD (last one with backpack opened)
	public static HUD GetActiveHUD()
	{
		// May be null when no backpack view is showing.
		return _activeHUD;
	}

	// Initializes UI and variables.
	public void Initialize(PlayerBase player, Backpack backpack)
	{
		// Each call resets the star and icon animations and rebuilds the styles and text elements,
		// so it can be called again for a new player or backpack.
		_player   = player;
		_backpack = backpack;
		_displayInventory = false;

		// Tutorial texts
		MM.Get._dialogManager.ControllingPlayer = _player._playerNum;

		// Star counter animation.
		_starCount				= _backpack._starCount;
		// Starting _starCount at the backpack's value keeps the counter from animating or flashing
		// on the first frame.
		_starCountTimer			= 0.0f;
		_starCountAlpha			= 0.0f;
		_starCountAlphaTarget	= 0.0f;
		_mainIconSizeAnimation		= 0.0f;
		_secondaryIconSizeAnimation	= 0.0f;
		_starCountAnimation			= 0.0f;

		// Initialization of factors.
		_selectionItemsFactors    = new float[GRID_X * GRID_Y];
		// Sized from GRID_X and GRID_Y at call time (7 and 2), giving 14 item factors and 12
		// souvenir factors; Render indexes them by grid index.
		_selectionSouvenirsFactors = new float[(GRID_X - 1) * GRID_Y];

		// These statics must be set before GenerateBottomBoxes, which builds the tutorial boxes
		// from them.
		_itemText = Localize.Get("press_display_items", Localize.Type.Backpack);
		_souvenirText = Localize.Get("press_display_souvenirs", Localize.Type.Backpack);

		_usedQuestItemAlpha = 0.0f;
		_usedQuestItemAnimParam = 0.0f;
		_usedQuestItemName = string.Empty;


		// Five styles share white text and word wrap except _styleStar, which keeps the number on
		// one line and anchors it at the upper left.
		Color WHITE = Color.white;
		_styleItalicSmall = new GUIStyle();
		_styleItalicSmall.font = _fontItalicSmall;
		_styleItalicSmall.wordWrap = true;
		_styleItalicSmall.normal.textColor = WHITE;
		_styleItalicSmall.alignment = TextAnchor.UpperCenter;
		
		_styleItalicMedium = new GUIStyle();
		_styleItalicMedium.font = _fontItalicMedium;
		_styleItalicMedium.wordWrap = true;
		_styleItalicMedium.normal.textColor = WHITE;
		_styleItalicMedium.alignment = TextAnchor.MiddleCenter;
		
		_styleItalicBig = new GUIStyle();
		_styleItalicBig.font = _fontItalicBig;
		_styleItalicBig.wordWrap = true;
		_styleItalicBig.normal.textColor = WHITE;
		_styleItalicBig.alignment = TextAnchor.MiddleCenter;
		
		_styleRegularBig = new GUIStyle();
		_styleRegularBig.font = _fontRegularBig;
		_styleRegularBig.wordWrap = true;
		_styleRegularBig.normal.textColor = WHITE;
		_styleRegularBig.alignment = TextAnchor.MiddleLeft;

		_styleStar = new GUIStyle();
		_styleStar.font = _fontRegularBig;
		_styleStar.wordWrap = false;
		_styleStar.normal.textColor = WHITE;
		_styleStar.alignment = TextAnchor.UpperLeft;

		// Offsets start at 1, so in Render's stagger (offset / count) even the earliest slot gets
		// a small delay and the last gets the full _time / 3.
		_souvenirOffsets = new List<int>();
		for (int i = 0; i < (GRID_X - 1) * GRID_Y; ++i)
			_souvenirOffsets.Add(i + 1);
		
		_itemOffsets = new List<int>();
		for (int i = 0; i < GRID_X * GRID_Y + 1; ++i)
			_itemOffsets.Add(i + 1);
		
		// Centre value, meaning closed; with _time 1.5 this is 0.75.
		_xLerp = _time * 0.5f;
		GenerateBottomBoxes();
			
		// The item box's alpha is forced to 0.2 and remembered as the full value, while text and
		// shadow alphas keep the dialog system's defaults.
		_boxAlpha = _itemTextBox._color.a = 0.2f;
		_textAlpha = _itemTextBox._textAlpha;
		_shadowAlpha = _itemTextBox._shadowAlpha;

		// Positions are set later by SetTopText and SetBottomText; here only the text, style and
		// centre alignment are fixed.
		_headerText = new PidUITextElement(
			new TextBoxFormatter(Localize.Get("backpack", Localize.Type.Backpack), _styleItalicBig, UnityEngine.Vector2.one, PidGUI.UIArea.width, PidGUI.UIArea.height, 500.0f, 0.0f),
			UnityEngine.Color.white,
			UnityEngine.Vector2.zero,
			PidUITextElement.HAlign.CENTER,
			true, false);
		_headerText.Alignment = PidUITextElement.HAlign.CENTER;

		_topText = new PidUITextElement(
			new TextBoxFormatter(Localize.Get("instruction_equip_item", Localize.Type.Backpack), _styleItalicSmall, UnityEngine.Vector2.one, PidGUI.UIArea.width, PidGUI.UIArea.height, 500.0f, 0.0f),
			UnityEngine.Color.white,
			UnityEngine.Vector2.zero,
			PidUITextElement.HAlign.CENTER,
			true, false);
		_topText.Alignment = PidUITextElement.HAlign.CENTER;

		_footerText = new PidUITextElement(
			new TextBoxFormatter(string.Empty, _styleItalicMedium, UnityEngine.Vector2.one, PidGUI.UIArea.width, PidGUI.UIArea.height, 500.0f, 0.0f),
			UnityEngine.Color.white,
			UnityEngine.Vector2.zero,
			PidUITextElement.HAlign.CENTER,
			true, false);
		_footerText.Alignment = PidUITextElement.HAlign.CENTER;

		_bottomText = new PidUITextElement(
			new TextBoxFormatter(string.Empty, _styleItalicSmall, UnityEngine.Vector2.one, PidGUI.UIArea.width, PidGUI.UIArea.height, 500.0f, 0.0f),
			UnityEngine.Color.white,
			UnityEngine.Vector2.zero,
			PidUITextElement.HAlign.CENTER,
			true, false);
		_bottomText.Alignment = PidUITextElement.HAlign.CENTER;

		// Text building is bracketed by setting the dialog manager's ControllingPlayer to this
		// player and back to 0; SetTopText, SetBottomText and the rebuilds in Update do the same.
		MM.Get._dialogManager.ControllingPlayer = 0;
	}

	/// <summary>
	/// Rebuilds both tutorial boxes from the static prompt strings, so it must follow any change to
	/// _itemText or _souvenirText.
	/// </summary>
	private void GenerateBottomBoxes()
	{
		_itemTextBox = DialogManager.GetTextBox(_itemText, "tutorial style", 60, new Vector2(16.0f, 8.0f), false);
		
		// Centres the box horizontally and puts its bottom edge 50 units above the screen bottom;
		// for a 400x80 box the rect becomes x 440, y 590.
		Rect r = new Rect((TargetWidth * 0.5f) - (_itemTextBox._rect.width * 0.5f), TargetHeight - _itemTextBox._rect.height, _itemTextBox._rect.width, _itemTextBox._rect.height);
		r.y -= 50;
		_itemTextBox._rect = r;
		
		_souvenirTextBox = DialogManager.GetTextBox(_souvenirText, "tutorial style", 60, new Vector2(16.0f, 8.0f), false);
		
		r = new Rect((TargetWidth * 0.5f) - (_souvenirTextBox._rect.width * 0.5f), TargetHeight - _souvenirTextBox._rect.height, _souvenirTextBox._rect.width, _souvenirTextBox._rect.height);
		r.y -= 50;
		_souvenirTextBox._rect = r;
	}

	// Sets top text within headers, sets caption and instructions.
	private void SetTopText()
	{
		// Reads _displaySouvenirs to choose between the backpack and souvenirs captions and
		// between the matching instructions.
		MM.Get._dialogManager.ControllingPlayer = _player._playerNum;

		_headerText.Text = _displaySouvenirs ? Localize.Get("souvenirs", Localize.Type.Backpack) : Localize.Get("backpack", Localize.Type.Backpack);

		float scale = 1.0f;
		Rect area = new Rect();
		area.width  = TargetWidth;
		area.height = 300 * scale;
		area.x = TargetWidth * 0.5f - area.width * 0.5f;
		// The area is 300 high and centred 285 above screen centre, so y = 360 - 150 - 285 = -75
		// and the header's centre sits at y 75.
		area.y = TargetHeight * 0.5f - area.height * 0.5f - 285 * scale;		
		_headerText.Position = new Vector2(area.x + area.width * 0.5f - _headerText.Area.width * 0.5f, area.y + area.height * 0.5f - _headerText.Area.height * 0.5f);
		
		_topText.Text = _displaySouvenirs ? Localize.Get("instruction_souvenirs", Localize.Type.Backpack) : Localize.Get("instruction_equip_item", Localize.Type.Backpack);
		
		area = new Rect();
		area.width  = TargetWidth;
		area.height = 300 * scale;
		area.x = TargetWidth * 0.5f - area.width * 0.5f;
		// The instructions area starts at y = 360 - 150 - 98 = 112, and the text's top edge is
		// placed there.
		area.y = TargetHeight * 0.5f - area.height * 0.5f - 98 * scale;
		_topText.Position = new Vector2(area.x + area.width * 0.5f - _topText.Area.width * 0.5f, area.y);

		MM.Get._dialogManager.ControllingPlayer = 0;
	}
	
	// Sets right and left text within footers, sets item/souvenir name and description.
	private void SetBottomText()
	{
		// Fills the name and description of the selected slot and leaves both empty for slots that
		// are neither quest items nor acquired.
		MM.Get._dialogManager.ControllingPlayer = _player._playerNum;

		if (!_displaySouvenirs)
		{
			// Assumes _currentSelectionIndex is a valid index into _items, which holds while the
			// selection stays inside the 14-slot grid.
			BackpackItem item = _backpack.GetByType(_items[_currentSelectionIndex]._type);

			if (_items[_currentSelectionIndex]._questItem || item._isAquired)
			{
				// Quest descriptions are indexed from the selection minus 11; selecting slot 12
				// asks the backpack for quest entry 1.
				int index = _currentSelectionIndex - 11;
				_footerText.Text = _items[_currentSelectionIndex]._questItem ? _backpack.GetQuestItemName(index) : item._name;
				_bottomText.Text = _items[_currentSelectionIndex]._questItem ? _backpack.GetQuestItemDescription(index) : item._description;
			}
			else
			{
				_footerText.Text = string.Empty;
				_bottomText.Text = string.Empty;
			}
		}
		else
		{
			BackpackSouvenir souvenir = _backpack.GetSouvenirByType(_souvenirs[_currentSelectionIndex]._type);
			
			if (souvenir._isAquired)
			{
				_footerText.Text = souvenir._name;
				_bottomText.Text = souvenir._description;
			}
			else
			{
				_footerText.Text = string.Empty;
				_bottomText.Text = string.Empty;
			}
		}
		
		float scale = 1.0f;
		Rect area = new Rect();
		area.width  = TargetWidth;
		area.height = 300 * scale;
		area.x = TargetWidth * 0.5f - area.width * 0.5f;
		// The footer area spans y 310 to 610, and the name is vertically centred at y 460 minus
		// half a line height.
		area.y = TargetHeight * 0.5f - area.height * 0.5f + 100 * scale;
		_footerText.Position = new Vector2(area.x + area.width * 0.5f - _footerText.Area.width * 0.5f, area.y + area.height * 0.5f - _footerText.Style.lineHeight * 0.5f);

		area = new Rect();
		area.width  = TargetWidth;
		area.height = 300 * scale;
		area.x = TargetWidth * 0.5f - area.width * 0.5f;
		// The description starts at y = 360 - 150 + 268 = 478, below the name.
		area.y = TargetHeight * 0.5f - area.height * 0.5f + 268 * scale;		
		_bottomText.Position = new Vector2(area.x + area.width * 0.5f - _bottomText.Area.width * 0.5f, area.y);

		MM.Get._dialogManager.ControllingPlayer = 0;
	}

	// MonoBehaviour Start.
	public void Start()
	{
		// Takes the blur component from the main camera and zeroes its spread; Update and Render
		// later read _pb without null checks.
		if (_pb == null)
		{
 			_pb = MM.Get._cameraManager.GetMainCamera().GetComponent<PidBlur>();
			_pb.blurSpread = 0.0f;
 		}
	}

	// OnDestroy --1. Prevents game from being paused if HUD was destroyed on-the-fly.
	private void OnDestroy()
	{
		// When the HUD is destroyed with the backpack open, the pause and backpack audio state it
		// set are undone here.
		if (_displayInventory)
		{
			MM.Get._gameManager.UnpauseGame();
			AudioManager.SetInBackpack(false);
		}
	}

	// Sets the queued
	private void ActivateHudInQueue()
	{
		// Clearing the static slot lets the queued HUD take it, because its _xLerp is off centre
		// and Update activates any visible HUD while the slot is empty.
		_activeHUD				= null;

		// The queued HUD inherits the current view position, so it opens already on the same grid
		// without replaying the pop-in.
		_hudInQueue._xLerp		= _xLerp;

		// The two player-number slide values are swapped, so each number keeps its on-screen
		// progress when the roles of owner and queued player exchange.
		_hudInQueue._playerNumber			= _queueNumber;
		_hudInQueue._queueNumber			= _playerNumber;

		// The queued HUD is marked open without calling PauseGame again; the pause taken when it
		// was queued stays in force.
		_hudInQueue._displayInventory		= true;
		_hudInQueue._displaySouvenirs		= _displaySouvenirs;

		_hudInQueue._tutorialTextLerp		= _tutorialTextLerp;

		_hudInQueue._currentSelectionIndex	= _currentSelectionIndex;

		_queueNumber			= 0.0f;
		_playerNumber			= 0.0f;

		// Copying the highlight factors keeps the selected frame's size unchanged during the
		// handover.
		for (int i = 0; i < _selectionSouvenirsFactors.Length; ++i)
		{
			_hudInQueue._selectionSouvenirsFactors [i]	= _selectionSouvenirsFactors [i];
		}
		for (int i = 0; i < _selectionItemsFactors.Length; ++i)
		{
			_hudInQueue._selectionItemsFactors [i]	= _selectionItemsFactors [i];
		}

		// This HUD jumps straight to closed with no close animation, since the other HUD now draws
		// the grid.
		_xLerp					= _time * 0.5f;
		_tutorialTextLerp		= 0.0f;

		// For player 1's HUD the queued HUD's Update runs at once, so it takes _activeHUD within
		// this same frame.
		if (_player._playerNum == 1)
			_hudInQueue.Update();

		_hudInQueue = null;
	}

	// Makes an item notification appear.
	public void UseQuestItem(string textureName, float time, bool playSound)
	{
		// play sound
		if (_usedQuestItemAlpha <= 0.0f && playSound)
		{
			// The sound plays only when the notice is not already showing, so repeated calls
			// during a notice stay silent.
			_player._sound.Play( PlayerSound.Action.GOT_QUEST_ITEM, false, false );
		}

		if (_usedQuestItemAlpha <= 0.0f)
			_usedQuestItemAnimParam = 0.0f;

		// An empty name leaves the notice untouched, so the call can then only play the sound or
		// restart the pop-in.
		if (textureName != string.Empty)
		{
			_usedQuestItemName = textureName;
			// Alpha starts at 1 + time and drops by the frame delta, giving time seconds at full
			// opacity and a 1 s fade; e.g. time 2 gives 3 s in all.
			_usedQuestItemAlpha = 1.0f + time;
		}
	}

	/// <summary>
	/// Only sets the target; Update fades _showHUDParam toward it over 0.5 s.
	/// </summary>
	public void SetVisible(bool b)
	{
		_showHUDParamTarget = b ? 1.0f : 0.0f;
	}

	// Per-frame update
	public void Update()
	{
		float deltaTimer = PidTimer._pausedDeltaTime;
		// Clamping the target between current minus and plus 2 * dt moves the value toward the
		// target by at most 2 per second.
		_showHUDParam = Mathf.Clamp(_showHUDParamTarget, _showHUDParam - deltaTimer * 2.0f, _showHUDParam + deltaTimer * 2.0f);

		if (!PidTimer._isPaused)
		{
			// The quest notice only counts down while PidTimer reports the game unpaused, so it
			// holds while the backpack is open.
			_usedQuestItemAlpha -= deltaTimer;
		}

		// Kept so the centre-crossing check below can compare the view position before and after
		// this frame's motion.
		float previous = _xLerp;

		// Open and close input is read only at rest: closed (exactly 0.75) or fully open (0 or
		// 1.5), never mid-animation.
		if (_xLerp == _time * 0.5f || Mathf.Abs(_xLerp - _time * 0.5f) == _time * 0.5f)
		{
			HUD ActiveHUD = GetActiveHUD();

		    // The inventory button works only when no level is loading, no menu is open and the
		    // HUD is set visible.
		    if ( (_player.GetInput().GetButtonDown(InputLayout.Button.INVENTORY) && !MM.Get._gameManager.IsLoadingALevel && !MM.Get._menuManager.IsMenuOpen() && _showHUDParamTarget > 0.0f ) )
		    {
				// Another player's HUD is showing its backpack: the first press queues this HUD
				// and pauses the game, and a second press leaves the queue and unpauses.
				if ( !_displayInventory && ActiveHUD != null && ActiveHUD != this && ActiveHUD._displayInventory )
				{
					if ( ActiveHUD._hudInQueue == null )
					{
						ActiveHUD._hudInQueue	= this;
						MM.Get._gameManager.PauseGame();
					}
					else
					{
						ActiveHUD._hudInQueue	= null;
						MM.Get._gameManager.UnpauseGame();
					}
				}
				else
				{
					// Otherwise the press toggles this HUD's backpack, with the game paused
					// exactly while it is open.
					_displayInventory = !_displayInventory;

					if ( _displayInventory)
			        	MM.Get._gameManager.PauseGame();
					else
			        	MM.Get._gameManager.UnpauseGame();
				}

				// Closing with a player waiting hands the open backpack to that player instead of
				// unpausing.
				if ( !_displayInventory && _hudInQueue )
				{
					ActivateHudInQueue();
					MM.Get._audioManager.PlaySound(_closeSound);
				}
				else
				{
					// Open sound when this HUD is now open or waiting in the active HUD's queue,
					// close sound otherwise.
					MM.Get._audioManager.PlaySound((_displayInventory || (_activeHUD && _activeHUD._hudInQueue && _activeHUD._hudInQueue == this)) ? _openSound : _closeSound);
				}
				// Backpack audio mode stays on for an open or queued HUD.
				AudioManager.SetInBackpack(_displayInventory || (_activeHUD && _activeHUD._hudInQueue && _activeHUD._hudInQueue == this));
		    }
		    else if (!MM.Get._menuManager.IsMenuOpen() && _player.GetInput().GetButtonDown(InputLayout.Button.CANCEL))
	        {
	        	// Cancel closes this HUD only when it is fully open, or removes it from the active
	        	// HUD's queue when it is waiting there.
	        	if ( ( _displayInventory && Mathf.Abs(_xLerp - _time * 0.5f) == _time * 0.5 && Mathf.Abs(_xLerp - _time * 0.5f) == _time * 0.5) || (ActiveHUD && ActiveHUD._hudInQueue && ActiveHUD._hudInQueue == this) )
		        {
					_displayInventory = false;

					// A waiting HUD is handed the backpack before the pause is released, but
					// UnpauseGame still runs right after.
					if ( _hudInQueue )
					{
						ActivateHudInQueue();
					}
					else if (ActiveHUD && ActiveHUD._hudInQueue == this)
					{
						ActiveHUD._hudInQueue	= null;
					}

					MM.Get._audioManager.PlaySound(_closeSound);
		        	MM.Get._gameManager.UnpauseGame();
					AudioManager.SetInBackpack(false);
	        	}
	        }
		}

		// The souvenir button works only after the souvenir menu is unlocked and while a grid is
		// fully open, since the closed value gives a distance of 0.
		if (_backpack.SouvenirMenuUnlocked && Mathf.Abs(_xLerp - _time * 0.5f) == _time * 0.5 &&_player.GetInput().GetButtonDown(InputLayout.Button.SOUVENIRS) && !MM.Get._menuManager.IsMenuOpen())
        {
			_displaySouvenirs = !_displaySouvenirs;
			MM.Get._audioManager.PlaySound(_openSound);
        }
		
		if (_displayInventory)
		{
			if (_displaySouvenirs)
			{
				// Moving toward souvenirs, _xLerp rises at 2 per second until it passes centre and
				// then at 1 per second; from items at 0 the trip takes 0.375 s plus 0.75 s.
				if (_xLerp > _time * 0.5f)
				{
					_xLerp = Mathf.Min(_xLerp + deltaTimer, _time);
				}
				else
				{
					_xLerp = Mathf.Min(_xLerp + deltaTimer * _shrinkMod, _time);
				}
				
				// Moves to +1 in 1/3 s, which shows the item prompt box while souvenirs are open.
				_tutorialTextLerp = Mathf.MoveTowards(_tutorialTextLerp, 1, deltaTimer * 3.0f);
			}
			else
			{
				// Mirror of the souvenir case: _xLerp falls to 0, fast while above centre and at
				// normal speed below it.
				if (_xLerp < _time * 0.5f)
				{
					_xLerp = Mathf.Max(_xLerp - deltaTimer, 0);
				}
				else
				{
					_xLerp = Mathf.Max(_xLerp - deltaTimer * _shrinkMod, 0);
				}
				
				_tutorialTextLerp = Mathf.MoveTowards(_tutorialTextLerp, -1, deltaTimer * 3.0f);
			}

			// The player-number slide grows at 3 per second to 1.1; Render's PingPong turns 1.1
			// into 0.9, so the number overshoots and settles back slightly.
			_playerNumber = Mathf.Min(_playerNumber + deltaTimer * 3.0f, 1.1f);

			if (_hudInQueue)
			{
				// The queued player's number slides in only while someone is waiting.
				_queueNumber = Mathf.Min(_queueNumber + deltaTimer * 3.0f, 1.1f);
			}
			else
			{
				_queueNumber = Mathf.Max(_queueNumber - deltaTimer * 3.0f, 0.0f);
			}

			// Blur follows the distance from centre, e.g. 3.0 when fully open, but Max keeps it
			// from dropping as the view passes through centre between grids.
			_pb.blurSpread = Mathf.Max(_pb.blurSpread, Mathf.Lerp(0, _blurSpread, (Mathf.Abs(_xLerp - _time * 0.5f) / (_time * 0.5f)) ) );
		}
		else
		{
			_playerNumber = Mathf.Max(_playerNumber - deltaTimer * 3.0f, 0.0f);
			_queueNumber = Mathf.Max(_queueNumber - deltaTimer * 3.0f, 0.0f);
			
			// While closed the prompt boxes fade out, moving to 0 at 4 per second.
			_tutorialTextLerp = Mathf.MoveTowards(_tutorialTextLerp, 0, deltaTimer * 4.0f);
		}
		
		if (_backpack.SouvenirMenuUnlocked)
		{		
			// The sign of _tutorialTextLerp picks which prompt box is shown, and its magnitude
			// scales that box's alpha; the box is re-added to the dialog manager every frame.
			if (_tutorialTextLerp > 0.0f)
			{
				_itemTextBox._color.a = Mathf.Lerp(0, _boxAlpha, _tutorialTextLerp);
				_itemTextBox._textAlpha = Mathf.Lerp(0, _textAlpha, _tutorialTextLerp);
				_itemTextBox._shadowAlpha = Mathf.Lerp(0, _shadowAlpha, _tutorialTextLerp);
				MM.Get._dialogManager.AddBoxOnTop(_itemTextBox);
			}
			else if (_tutorialTextLerp < 0.0f)
			{
				_souvenirTextBox._color.a = Mathf.Lerp(0, _boxAlpha, -_tutorialTextLerp);
				_souvenirTextBox._textAlpha = Mathf.Lerp(0, _textAlpha, -_tutorialTextLerp);
				_souvenirTextBox._shadowAlpha = Mathf.Lerp(0, _shadowAlpha, -_tutorialTextLerp);
				MM.Get._dialogManager.AddBoxOnTop(_souvenirTextBox);
			}
		}

		// E.g. _xLerp 0 gives 0, 0.75 gives 1 and 1.5 gives 2; Render turns this into text tints
		// that fade as the view nears centre.
		_souvenirAlpha = Mathf.Lerp(0.0f, 2.0f, _xLerp / _time);
		
		// Close animation for the active HUD: _xLerp moves to centre at 4 per second (0.1875 s
		// from 0) with the blur following it down.
		if ( !_displayInventory && _wasActive && GetActiveHUD() == this )
		{
			_xLerp = Mathf.MoveTowards(_xLerp, (_time * 0.5f), PidTimer._pausedDeltaTime * 4.0f);
			_pb.blurSpread = Mathf.Lerp(0, _blurSpread, (Mathf.Abs(_xLerp - _time * 0.5f) / (_time * 0.5f)) );
			// Activity ends only once both the view and the blur have settled to within
			// Single.Epsilon.
			if (Mathf.Abs(_xLerp - _time * 0.5f) < Single.Epsilon && Mathf.Abs(_pb.blurSpread) < Single.Epsilon)
			{
				_wasActive = false;
			}
		}

		// Any off-centre _xLerp counts as visible, which includes opening, switching between grids
		// and closing.
		if (_xLerp != _time * 0.5f)
		{
			_inventoryVisible = true;
		}
		else
		{
			_inventoryVisible = false;
		}
		
		//If the start or end of the lerp crosses the middle of the range,
		if (Mathf.Sign(previous - (_time * 0.5f)) != Mathf.Sign(_xLerp - (_time * 0.5f)))
		{
			//Randomize positions.
			Shuffle(ref _souvenirOffsets);
			// Unity's Mathf.Sign returns 1 for 0, so centre counts as the souvenir side; opening
			// items from 0.75 to 0.74 flips the sign from 1 to -1 and lands here.
			Shuffle(ref _itemOffsets);

			//Default selection
			if (_displaySouvenirs)
			{
				// Entering souvenirs selects the first slot and clears the item highlights so no
				// item frame stays enlarged.
				_currentSelectionIndex = 0;

				for (int i = 0; i < _selectionItemsFactors.Length; ++i)
				{
					_selectionItemsFactors[i] = 0.0f;
				}
			}
			else
			{
				// Entering items preselects the slot of the equipped item; if several slots share
				// its type, the last one wins.
				_currentSelectionIndex = 0;
				if (_backpack.GetCurrentItem() != null)
				{
					BackpackItem.Type type = _backpack.GetCurrentItem()._type;

					for (int i = 0; i < _items.Length; ++i)
						if (_items[i]._type == type)
							_currentSelectionIndex = i;
				}

				for (int i = 0; i < _selectionSouvenirsFactors.Length; ++i)
					_selectionSouvenirsFactors[i] = 0.0f;
			}

			// Set text
			SetTopText();
			// Text and prompt boxes are rebuilt for the view just entered.
			SetBottomText();

			// Re-generate texts
			MM.Get._dialogManager.ControllingPlayer = _player._playerNum;
			GenerateBottomBoxes();
			MM.Get._dialogManager.ControllingPlayer = 0;
		}
		
		//If there is no active HUD and our HUD is visible,
		if (GetActiveHUD() == null && _inventoryVisible)
		{
			//Start the activity.
			_activeHUD = this;
			// Taking the slot happens only when no other HUD holds it, so a second player's open
			// backpack waits in the queue instead.
			_wasActive = true;

			//Reset steering animation.
			_selectionTimestamp = 0.0f;
			
			//Randomize positions.
			Shuffle(ref _souvenirOffsets);
			Shuffle(ref _itemOffsets);
						
			//Default selection
			_displaySouvenirs = false;
			// Fading other dialogs to 0 while the backpack is shown; deactivation fades them back
			// to 1.
			MM.Get._dialogManager.Fade(0.0f);

			//Set selection index.
			_currentSelectionIndex = 0;
			// Reopening always starts on items with the equipped item preselected, as in the
			// centre-crossing case.
			if (_backpack.GetCurrentItem() != null)
			{
				BackpackItem.Type type = _backpack.GetCurrentItem()._type;
				
				for (int i = 0; i < _items.Length; ++i)
					if (_items[i]._type == type)
						_currentSelectionIndex = i;
			}
			
			//Enable blur.
            if (_pb != null)
			    _pb.enabled = true;
			
			//Set text
			SetTopText();
			SetBottomText();

			// Re-generate texts
			MM.Get._dialogManager.ControllingPlayer = _player._playerNum;
			GenerateBottomBoxes();
			MM.Get._dialogManager.ControllingPlayer = 0;
		}
		else if (GetActiveHUD() == this && !_inventoryVisible)
		{
			//Stop the activity.
			_activeHUD = null;
			// Reached once _xLerp has settled at centre, which releases the static slot for any
			// other HUD.
			MM.Get._dialogManager.Fade(1.0f);

			//Reset animation params.
			_xLerp = _time * 0.5f;
            // Blur and highlights are reset right away so the next open starts from zero.
            _pb.blurSpread = 0;
			
			//Disable factors.
			for (int i = 0; i < _selectionItemsFactors.Length; ++i)
				_selectionItemsFactors[i] = 0.0f;
			// Both factor arrays are cleared, leaving no frame enlarged on the next open.
			for (int i = 0; i < _selectionSouvenirsFactors.Length; ++i)
				_selectionSouvenirsFactors[i] = 0.0f;

			if (_pb != null)
			    _pb.enabled = false;
		}
		
		// Selection, equipping and highlight easing run only for the HUD that owns the active
		// slot.
		if (GetActiveHUD() == this)
		{
			Vector3 joystickDirection = _player.GetInput().GetDirection();
			
			// Navigation is only possible while a grid is fully open.
			if (Mathf.Abs(_xLerp - _time * 0.5f) == _time * 0.5)
			{
				if (Mathf.Abs(joystickDirection.x) > 0.8f || Mathf.Abs(joystickDirection.y) > 0.8f)
				{
					if (!MM.Get._menuManager.IsMenuOpen())
					{
						// A held stick steps at most every 0.15 s; releasing it resets the
						// timestamp so the next push steps immediately.
						if (PidTimer._pausedTime - _selectionTimestamp > 0.15f)
						{
							_selectionTimestamp = PidTimer._pausedTime;

							if (Mathf.Abs(joystickDirection.x) > 0.8f)
							{
								if (joystickDirection.x < 0)
								{
									// Left and right stop at row ends: with GRID_X 7, index 7 is
									// column 0 and cannot move left.
									if (_currentSelectionIndex % GRID_X > 0)
									{
										_currentSelectionIndex--;
										MM.Get._audioManager.PlaySound(_flickSounds[UnityEngine.Random.Range(0, _flickSounds.Length)]);
									}
								}
								else
								{
									if (_currentSelectionIndex % GRID_X < (GRID_X - 1))
									{
										_currentSelectionIndex++;
										MM.Get._audioManager.PlaySound(_flickSounds[UnityEngine.Random.Range(0, _flickSounds.Length)]);
									}
								}
							}

							if (Mathf.Abs(joystickDirection.y) > 0.8f)
							{
								if (joystickDirection.y < 0)
								{
									// A negative y is treated as down and adds a row; with a 7x2
									// grid, index 3 moves to 10 and index 10 stays.
									if (_currentSelectionIndex + GRID_X < GRID_X * GRID_Y)
									{
										_currentSelectionIndex += GRID_X;
										MM.Get._audioManager.PlaySound(_flickSounds[UnityEngine.Random.Range(0, _flickSounds.Length)]);
									}
								}
								else
								{
									if (_currentSelectionIndex - GRID_X >= 0)
									{
										_currentSelectionIndex -= GRID_X;
										MM.Get._audioManager.PlaySound(_flickSounds[UnityEngine.Random.Range(0, _flickSounds.Length)]);
									}
								}
							}
							// Name and description are refreshed after every step, even when the
							// move hit an edge.
							SetBottomText();
						}
					}
					else
					{
						_selectionTimestamp = 0.0f;
					}
				}
				else
				{
					_selectionTimestamp = 0.0f;
				}
			}
			else
			{
				_selectionTimestamp = 0.0f;
			}
			
			bool equipItem = false;
			int equipIndex = 0;
			
			// Equip input is read only while fully open and no menu is open.
			if (Mathf.Abs(_xLerp - _time * 0.5f) == _time * 0.5 && !MM.Get._menuManager.IsMenuOpen())
            {
				// ITEM1 or a positive ITEMS axis beyond 0.3 targets slot 0, and ITEM2 or an axis
				// below -0.3 targets slot 1; a held axis fires each frame.
				if (_player.GetInput().GetButtonDown(InputLayout.Button.ITEM1) || _player.GetInput().GetAxis(InputLayout.Axis.ITEMS) > 0.3f)
                {
					equipIndex = 0;
					equipItem = true;
                }
				else if (_player.GetInput().GetButtonDown(InputLayout.Button.ITEM2) || _player.GetInput().GetAxis(InputLayout.Axis.ITEMS) < -0.3f)
                {
					equipIndex = 1;
					equipItem = true;
                }
            }
            
			// The selection may exceed _items in the smaller souvenir grid's indices, so it is
			// bounds-checked before being used as an item slot.
			if (equipItem && _backpack != null && _currentSelectionIndex < _items.Length)
			{
                BackpackItem.Type type = _items[_currentSelectionIndex]._type;
                BackpackItem item      = _backpack.GetByType(type);
                // Only acquired, equippable items of a real type can be equipped; quest and empty
                // slots are ignored.
                if (type != BackpackItem.Type.None && item._isAquired && item._canEquip)
				{
                    // Choosing the item already in the target slot does nothing, which also makes
                    // a held axis harmless after the first frame.
                    if (_backpack.GetCurrentItem(equipIndex) == null || type != _backpack.GetCurrentItem(equipIndex)._type)
                    {
						int other = (equipIndex == 0) ? 1 : 0;
                        // The chosen item is already in the other slot: it is swapped by moving
                        // the target slot's item across, or the other slot is emptied when there
                        // is none or the move fails.
                        if (_backpack.GetCurrentItem(other) != null && type == _backpack.GetCurrentItem(other)._type)
                        {
							BackpackItem t = _backpack.GetCurrentItem(equipIndex);
							MM.Get._audioManager.PlaySound(_switchSound);
							if (t != null && _backpack.TryEquipItem(t._type, other))
							{
								if (t._isAquired)
								{
									// Main and secondary pulses are assigned by on-screen frame:
									// player 0's slot 0 and player 1's slot 1 both use the main
									// frame.
									if (other == 0 && _player._playerNum == 0 || other == 1 && _player._playerNum == 1)
										_mainIconSizeAnimation = 1.0f;
									else
										_secondaryIconSizeAnimation = 1.0f;
								}
							}
							else
								_backpack.TryEquipItem(BackpackItem.Type.None, other);
                        }
						else
                            MM.Get._audioManager.PlaySound(_selectSounds[equipIndex]);

						if (_backpack.TryEquipItem(type, equipIndex))
						{
							// Same mapping for the item just equipped into equipIndex.
							if (equipIndex == 0 && _player._playerNum == 0 || equipIndex == 1 && _player._playerNum == 1)
								_mainIconSizeAnimation = 1.0f;
							else
								_secondaryIconSizeAnimation = 1.0f;
						}
                    }
                }
			}
			
			// Highlights ease toward 1 for the selected slot of the open view and toward 0
			// elsewhere, growing in 1/50 s and shrinking in 1/20 s.
			for (int i = 0; i < _selectionItemsFactors.Length; ++i)
				_selectionItemsFactors[i]		= Mathf.Clamp((_currentSelectionIndex == i && !_displaySouvenirs) ? 1.0f : 0.0f, _selectionItemsFactors[i] - deltaTimer * 20.0f, _selectionItemsFactors[i] + deltaTimer * 50.0f);
			for (int i = 0; i < _selectionSouvenirsFactors.Length; ++i)
				_selectionSouvenirsFactors [i]	= Mathf.Clamp((_currentSelectionIndex == i && _displaySouvenirs) ? 1.0f : 0.0f, _selectionSouvenirsFactors[i] - deltaTimer * 20.0f, _selectionSouvenirsFactors[i] + deltaTimer * 50.0f);
		}
		
		// Capped just above 0.1, so a change in count is shown at most once every 0.1 s.
		_starCountTimer = Mathf.Min(_starCountTimer + deltaTimer, 0.11f);

		if (_backpack._starCount > _starCount)
			_starCountAnimation = 1.0f;
		// Any change in the backpack's count keeps the counter visible: target 6 gives 5 s fully
		// shown and then a 1 s fade.
		if (_backpack._starCount != _starCount && _starCountTimer > 0.1f)
		{
			_starCountTimer = 0.0f;
			_starCountAlphaTarget = 6.0f;
		}
		// If the count is falling, Clamp returns the lower bound, so the shown count counts down
		// at 50 per second; e.g. 100 to 80 takes 0.4 s.
		_starCount = Mathf.Clamp(_backpack._starCount, _starCount - deltaTimer * 50.0f, _backpack._starCount);


		_starCountAlphaTarget -= deltaTimer;
		// Alpha rises to the target within 0.1 s but drops almost at once (1000 per second).
		_starCountAlpha = Mathf.Clamp(Mathf.Clamp01(_starCountAlphaTarget), _starCountAlpha - deltaTimer * 1000, _starCountAlpha + deltaTimer * 10.0f);

		// Each pulse lasts 0.125 s at 8 per second.
		_mainIconSizeAnimation = Mathf.Clamp01(_mainIconSizeAnimation - deltaTimer * 8);
		_secondaryIconSizeAnimation = Mathf.Clamp01(_secondaryIconSizeAnimation - deltaTimer * 8);
		_starCountAnimation = Mathf.Clamp01(_starCountAnimation - deltaTimer * 8);

		float targetEquippedItemAlpha = 0.0f;
		

		// The equipment frames are shown once the backpack holds any acquired item.
		for (int i = 0; i < 2; ++i)
		{
			if (_backpack.GetNumberOfAcquiredItems() > 0)
			{
				targetEquippedItemAlpha = 1.0f;
				break;
			}
		}
		_equippedItemAlpha = Mathf.Clamp(Mathf.Clamp01(targetEquippedItemAlpha), _equippedItemAlpha - deltaTimer * 1000, _equippedItemAlpha + deltaTimer * 10.0f);
	}

	/// <summary>
	/// Fisher-Yates shuffle in place: each position from the end swaps with a random index at or
	/// below it; lists of 0 or 1 items are unchanged.
	/// </summary>
	public void Shuffle(ref List<int> list)
	{
		System.Random rng = new System.Random(); 
		int n = list.Count;  
		while (n > 1) {  
			n--;  
			int k = rng.Next(n + 1);  
			int value = list[k];  
			list[k] = list[n];  
			list[n] = value;  
		}
	}

	/// <summary>
	/// Easing curve that overshoots before settling: the value is clamped to 0..1, so 0 gives start
	/// and 1 gives end, while 0.5 gives about 1.129 of the range.
	/// </summary>
	public float Berp(float start, float end, float value) {
		value = Mathf.Clamp01(value);
		value = (Mathf.Sin(value * Mathf.PI * (0.9f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
		return start + (end - start) * value;
	}

	// Renders all HUD elements.
	public void Render()
	{
		// All drawing happens on Repaint events only; layout and input events return at once.
		if(Event.current.type != UnityEngine.EventType.Repaint)
			return;
		
		PidGUI.matrix = Matrix4x4.identity;

		float scale = 1.0f;

		// Backup original matrix.
		Matrix4x4 originalMatrix = PidGUI.matrix;

		// Nothing is drawn for a dead player, not even the HUD icons.
		if (!_player.IsAlive()) return ;
		
		if (GetActiveHUD() == this)
		{
			Color originalColor = PidGUI.color;
			Color fadeAlpha = originalColor;
			// Screen darkening follows the blur: at the full spread of 3.0 the fade texture is
			// drawn at alpha 0.2.
			fadeAlpha.a = Mathf.Lerp(0, _fadeStrength, _pb.blurSpread / _blurSpread);
			PidGUI.color = fadeAlpha;

			Rect fullscreenRect = new Rect(0, 0, TargetWidth, TargetHeight);
			PidGUI.DrawTexture(fullscreenRect, _textureFade);

			PidGUI.color = originalColor;
			
			// Vars.
			float itemSelectedBaseWidth			= 158 * scale;
			float itemSelectedBaseHeight		= 158 * scale;

			float itemSelectedWidth				= 200 * scale;
			float itemSelectedHeight			= 200 * scale;
			
			float offsetX						= -50 * scale;
			float offsetY						= -54 * scale;

			GRID_X = 7;
			GRID_Y = 2;

			// Slots overlap by 50 horizontally and 54 vertically: 7 * 158 - 300 = 806 wide and 2 *
			// 158 - 54 = 262 high.
			float totalWidth					= GRID_X * itemSelectedBaseWidth + (GRID_X - 1) * offsetX;
			float totalHeight					= GRID_Y * itemSelectedBaseHeight + (GRID_Y - 1) * offsetY;

			Rect baseRect		= new Rect(0, 0, itemSelectedBaseWidth, itemSelectedBaseHeight);
			Rect internalRect	= new Rect();
			
			// Below centre the item grid is drawn and above centre the souvenir grid; at exact
			// centre neither is drawn.
			if (_xLerp < _time * 0.5f)
			{
				// Counts quest slots in grid order, so the nth quest-marked slot shows the
				// backpack's nth quest item.
				int questIndex = 0;
				for (int y = 0; y < GRID_Y; ++y)
				{
					for (int x = 0; x < GRID_X; ++x)
					{
						int index				= (y * GRID_X + x);
						bool select				= index == _currentSelectionIndex;
	
						float factor 			= _selectionItemsFactors[index];

						int offset				= _itemOffsets[index];

						// Stagger: with _time 1.5, t = 0.75 - _xLerp - 0.5 * offset / 15, so a
						// higher offset pops in later.
						float t						= _time - _xLerp - _time * 0.5f - Mathf.Lerp(0, _time / 3.0f, (float)offset / (float)_itemOffsets.Count);
						// Scaled by 1 / 0.375 and mapped by Lerp to 0..1.5; fully open (_xLerp 0),
						// offset 15 gives 1.0 and offset 1 gives 1.5, so every slot is at full
						// size.
						t							= Mathf.Lerp(0.0f, 1.5f, (t / (_time / 4.0f)) * _speed);
						baseRect.width				= Mathf.Lerp(itemSelectedBaseWidth, itemSelectedWidth, factor);
						baseRect.height				= Mathf.Lerp(itemSelectedBaseHeight, itemSelectedHeight, factor);

						if (_displayInventory && !_displaySouvenirs)
						{
							// Grid origin is x 640 - 403 = 237 and y 720 * 0.44 - 131 = 185.8,
							// with steps of 108 and 104; the Berp term starts each slot offset by
							// half its size so it grows from its centre.
							baseRect.x					= TargetWidth * 0.5f - totalWidth * 0.5f + x * (itemSelectedBaseWidth + offsetX) + Berp(Mathf.Lerp(itemSelectedBaseWidth, itemSelectedWidth, factor) * 0.5f, 0.0f, t);
							baseRect.y					= TargetHeight * GRID_Y_VALUE - totalHeight * 0.5f + y * (itemSelectedBaseHeight + offsetY) + Berp(Mathf.Lerp(itemSelectedBaseHeight, itemSelectedHeight, factor) * 0.5f, 0.0f, t);
							baseRect.width				*= Berp(0, 1, t);
							baseRect.height				*= Berp(0, 1, t);
						}
						else
						{
							// Closing or leaving items: slots shrink linearly while _xLerp moves
							// from 0 to 0.375 (with _slotsOnTime 0.5) and are gone beyond that.
							t							= ((_time * 0.5f) - Mathf.Min((_xLerp) * (1.0f / _slotsOnTime), (_time * 0.5f))) / (_time * 0.5f);
							baseRect.x					= TargetWidth * 0.5f - totalWidth * 0.5f + x * (itemSelectedBaseWidth + offsetX) + Mathf.Lerp(Mathf.Lerp(itemSelectedBaseWidth, itemSelectedWidth, factor) * 0.5f, 0.0f, t);
							baseRect.y					= TargetHeight * GRID_Y_VALUE - totalHeight * 0.5f + y * (itemSelectedBaseHeight + offsetY) + Mathf.Lerp(Mathf.Lerp(itemSelectedBaseHeight, itemSelectedHeight, factor) * 0.5f, 0.0f, t);
							baseRect.width				*= Mathf.Lerp(0, 1, t);
							baseRect.height				*= Mathf.Lerp(0, 1, t);
						}

						// Shifts the frame up-left by half of its growth, e.g. 21 when fully
						// highlighted, so the larger frame stays centred.
						baseRect.x				-= (itemSelectedWidth - itemSelectedBaseWidth) * 0.5f * factor;
						baseRect.y				-= (itemSelectedHeight - itemSelectedBaseHeight) * 0.5f * factor;
						
						ItemSlot itemSlot = null;
						BackpackItem item = null;
						int questItemCount = 0;
						int questItemMax = 0;
						bool questItemInfinite = false;
						
						if (index < _items.Length)
						{
							itemSlot				= _items[index];
							if (!itemSlot._questItem)
							{
								item				= _backpack.GetByType(itemSlot._type);
							}
							else
							{
								// Quest slots take their texture from the backpack each frame and
								// overwrite the serialized _normal, clearing it when the backpack
								// has none.
								Texture2D questTexture = _backpack.GetQuestItemTexture(questIndex, out questItemCount, out questItemMax, out questItemInfinite);
								if (questTexture != null)
									itemSlot._normal = questTexture;
								else
									itemSlot._normal = null;
								questIndex++;
							}
						}
						
						if(itemSlot._questItem)
						{
							itemSlot._isInfinite = questItemInfinite;
						}

						// Plain frame for empty, unacquired or unlimited items; the tagged frame,
						// which carries a count, for everything else.
						if ((item == null && itemSlot._normal == null) || (item != null && !item._isAquired) || (item != null && item._isInfinite) || (itemSlot != null && itemSlot._isInfinite))
						{
							PidGUI.DrawTexture(baseRect, select ? _textureFrameSelected : _textureFrame);
						}
						else
						{
							PidGUI.DrawTexture(baseRect, select ? _textureFrameTagSelected : _textureFrameTag);
						}
						if (itemSlot != null)
						{
							if((itemSlot._questItem && itemSlot._normal != null) || (item != null && item._isAquired))
							{
								// The icon fills the inner 75% of the frame, e.g. a 158 frame
								// gives a 118.5 icon inset by 19.75.
								internalRect				  = baseRect;
								internalRect.x				  += internalRect.width * 0.25f * 0.5f;
								internalRect.y				  += internalRect.height * 0.25f * 0.5f;
								internalRect.width			  -= internalRect.width * 0.25f;
								internalRect.height			  -= internalRect.height * 0.25f;

								// Colour icon when the item is a quest item with a texture,
								// unlimited or in stock; the black version when an acquired item
								// has a count of 0.
								if(itemSlot._questItem && itemSlot._normal || (item != null && item._isInfinite || (item != null && item._count > 0)))
								{
									PidGUI.DrawTexture(internalRect, itemSlot._normal);
								}
								else
								{
									PidGUI.DrawTexture(internalRect, itemSlot._black);
								}

								// The count tag is shown for limited items and for quest items
								// with a texture that are not unlimited.
								if ((itemSlot._questItem && itemSlot._normal && !itemSlot._isInfinite) || (item != null && !item._isInfinite))
								{
									Rect tagRect = GetTagRectFromFrameRect(baseRect);
									PidGUI.DrawTexture(tagRect, select ? _textureTagBigSelected : _textureTagBig);
									
									int itemCount = itemSlot._questItem ? questItemCount : item._count;
									// Quest items show a single count, marked by a maximum of -1;
									// regular items show count and maximum.
									int itemMax = itemSlot._questItem ? - 1 : item._maxCount;
									
									// Text pivot at 57.5% into the tag rect, near the tag's
									// centre.
									tagRect.x += tagRect.width * 0.575f;
									tagRect.y += tagRect.height * 0.575f;

									// The count text grows with the slot's pop-in (0.01 to 0.65)
									// plus up to 0.2 for the highlight, scaled around that pivot.
									if (_displayInventory && !_displaySouvenirs)
										PidGUI.ScaleAroundPivot(Vector2.one * (Berp(0.01f, 0.65f, t) + factor * 0.2f * Mathf.Clamp01(t)) * scale, new Vector2(tagRect.x, tagRect.y));
									else
									{
										PidGUI.ScaleAroundPivot(Vector2.one * (Mathf.Lerp(0.01f, 0.65f, t) + factor * 0.2f * Mathf.Clamp01(t)) * scale, new Vector2(tagRect.x, tagRect.y));
									}

									if (itemMax != -1)
										RenderItemNumber(itemCount, itemMax, tagRect, _styleItalicMedium);
									else
										RenderItemNumber(itemCount, tagRect, _styleItalicMedium);

									// Restoring the matrix after each tag keeps the scale from
									// piling onto later slots.
									PidGUI.matrix = originalMatrix;
								}
							}
						}
					}
				}
			}
			else if (_xLerp > _time * 0.5f)
			{
				// Souvenir grid is 6 wide; GRID_X stays 6 after Render and is reset to 7 only on
				// the next Render.
				GRID_X = 6;
				GRID_Y = 2;
				
				// 6 * 158 - 250 = 698 wide, so the souvenir grid starts at x 640 - 349 = 291.
				totalWidth					= GRID_X * itemSelectedBaseWidth + (GRID_X - 1) * offsetX;
				
				for (int y = 0; y < GRID_Y; ++y)
				{
					for (int x = 0; x < GRID_X; ++x)
					{
						int index				= (y * GRID_X + x);
						bool select			= index == _currentSelectionIndex;
						
						float factor 			= _selectionSouvenirsFactors[index];

						int offset				= _souvenirOffsets[index];
						// Same stagger as the items, measured from centre upward: t = _xLerp -
						// 0.75 - 0.5 * offset / 12.
						float t					= _xLerp - _time * 0.5f - Mathf.Lerp(0, _time / 3.0f, (float)offset / (float)_souvenirOffsets.Count);
						t						= Mathf.Lerp(0.0f, 1.5f, (t / (_time / 4.0f)) * _speed);
						baseRect.width			= Mathf.Lerp(itemSelectedBaseWidth, itemSelectedWidth, factor);
						baseRect.height			= Mathf.Lerp(itemSelectedBaseHeight, itemSelectedHeight, factor);

						if (_displayInventory && _displaySouvenirs)
						{
							baseRect.x					= TargetWidth * 0.5f - totalWidth * 0.5f + x * (itemSelectedBaseWidth + offsetX) + Berp(Mathf.Lerp(itemSelectedBaseWidth, itemSelectedWidth, factor) * 0.5f, 0.0f, t);
							baseRect.y					= TargetHeight * GRID_Y_VALUE - totalHeight * 0.5f + y * (itemSelectedBaseHeight + offsetY) + Berp(Mathf.Lerp(itemSelectedBaseHeight, itemSelectedHeight, factor) * 0.5f, 0.0f, t);
							baseRect.width				*= Berp(0, 1, t);
							baseRect.height				*= Berp(0, 1, t);
						}
						else
						{
							// Closing souvenirs mirrors the item case: slots vanish once _xLerp
							// has fallen 0.375 below 1.5.
							t							= ((_time * 0.5f) - Mathf.Min((_time - _xLerp) * (1.0f / _slotsOnTime), (_time * 0.5f))) / (_time * 0.5f);
							baseRect.x					= TargetWidth * 0.5f - totalWidth * 0.5f + x * (itemSelectedBaseWidth + offsetX) + Mathf.Lerp(Mathf.Lerp(itemSelectedBaseWidth, itemSelectedWidth, factor) * 0.5f, 0.0f, t);
							baseRect.y					= TargetHeight * GRID_Y_VALUE - totalHeight * 0.5f + y * (itemSelectedBaseHeight + offsetY) + Mathf.Lerp(Mathf.Lerp(itemSelectedBaseHeight, itemSelectedHeight, factor) * 0.5f, 0.0f, t);
							baseRect.width				*= Mathf.Lerp(0, 1, t);
							baseRect.height				*= Mathf.Lerp(0, 1, t);
						}

						baseRect.x				-= (itemSelectedWidth - itemSelectedBaseWidth) * 0.5f * factor;
						baseRect.y				-= (itemSelectedHeight - itemSelectedBaseHeight) * 0.5f * factor;
						
						SouvenirSlot souvenirSlot = null;
						BackpackSouvenir souvenir = null;
						
						if (index < _souvenirs.Length)
						{
							souvenirSlot = _souvenirs[index];
							souvenir = _backpack.GetSouvenirByType(souvenirSlot._type);
						}
						
						// Souvenir frames never carry a count tag.
						PidGUI.DrawTexture(baseRect, select ? _textureFrameSelected : _textureFrame);
						
						if (souvenirSlot != null)
						{
							internalRect = baseRect;
							internalRect.x += internalRect.width * 0.25f * 0.5f;
							internalRect.y += internalRect.height * 0.25f * 0.5f;
							internalRect.width -= internalRect.width * 0.25f;
							internalRect.height -= internalRect.height * 0.25f;
						
							// Collected souvenirs show their colour icon, others the black
							// version.
							if(souvenir._isAquired)
							{
								PidGUI.DrawTexture(internalRect, souvenirSlot._normal);
							}
							else
							{
								PidGUI.DrawTexture(internalRect, souvenirSlot._black);
							}
						}
					}
				}
			}
			
			if (_xLerp < _time * 0.5f)
			{
				// Items side: alpha 1 - _souvenirAlpha, so 1 fully open and 0 at centre.
				_headerText.Tint	= new Color(1, 1, 1, Mathf.Max(1.0f - _souvenirAlpha, 0.0f));
				_topText.Tint		= new Color(1, 1, 1, Mathf.Max(1.0f - _souvenirAlpha, 0.0f));
				_footerText.Tint	= new Color(1, 1, 1, Mathf.Max(1.0f - _souvenirAlpha, 0.0f));
				_bottomText.Tint	= new Color(1, 1, 1, Mathf.Max(1.0f - _souvenirAlpha, 0.0f));
			}
			else
			{
				// Souvenir side: alpha _souvenirAlpha - 1, so 1 fully open and 0 at centre.
				_headerText.Tint	= new Color(1, 1, 1, _souvenirAlpha - 1);
				_topText.Tint		= new Color(1, 1, 1, _souvenirAlpha - 1);
				_footerText.Tint	= new Color(1, 1, 1, _souvenirAlpha - 1);
				_bottomText.Tint	= new Color(1, 1, 1, _souvenirAlpha - 1);
			}

			_headerText.Render();
			_topText.Render();
			_footerText.Render();
			_bottomText.Render();
		}

		// The quest notice is drawn only by player 0's HUD, at a fixed spot near the top left.
		if (!_hackHideHUD && _player._playerNum == 0 && _usedQuestItemAlpha > 0.0f)
		{
			float t = Berp(0.0f, 1.0f, _usedQuestItemAnimParam);
			// The notice's pop-in is driven by unpaused delta time at 3 per second, and Berp makes
			// it overshoot slightly before settling.
			_usedQuestItemAnimParam = Mathf.Clamp01(_usedQuestItemAnimParam + PidTimer._deltaTime * 3.0f);

			Vector2 center = new Vector2(155.0f, 130.0f);
			float lh = 240.0f * t;
			// The notice texture is loaded by name from Resources/Textures each frame it is shown.
			Texture notif = (Texture)Resources.Load("Textures/" + _usedQuestItemName);
			Color originalColor = PidGUI.color;
			Color fadeAlpha = originalColor;
			// Alpha is full until the remaining time drops below 1 and then fades with it.
			fadeAlpha.a = Mathf.Clamp01(_usedQuestItemAlpha);
			PidGUI.color = fadeAlpha;
			Rect frameRect = new Rect(center.x - lh * 0.5f, center.y - lh * 0.5f, lh, lh);
			PidGUI.DrawTexture(frameRect, _textureFrame, ScaleMode.ScaleToFit, true);
			// The notice icon sits in the inner 70% of the 240-unit frame.
			frameRect.x += frameRect.width * 0.3f * 0.5f;
			frameRect.y += frameRect.height * 0.3f * 0.5f;
			frameRect.height *= 0.7f;
			frameRect.width *= 0.7f;
			PidGUI.DrawTexture(frameRect, notif, ScaleMode.ScaleToFit, true);
			PidGUI.color = originalColor;
		}

		if(MM.Get._gameManager.IsCoop())
		{
			if (_playerNumber > 0.0f || _queueNumber > 0.0f)
			{
				// PingPong folds the 0..1.1 slide back to 0.9 at its end, so the number overshoots
				// and settles back.
				float pn = Mathf.PingPong(_playerNumber, 1.0f);
				float qn = Mathf.PingPong(_queueNumber, 1.0f);

				// The left number belongs to player 0 (coloured for player 0's own HUD, grey
				// otherwise); at 0.9 it sits 10% of its width off screen.
				Rect numberOneRect = new Rect((1.0f - ((_player._playerNum == 0) ? pn : qn)) * -_numberOne.width, TargetHeight * 0.15f, _numberOne.width, _numberOne.height);
				PidGUI.DrawTexture(numberOneRect, (_player._playerNum == 0) ? _numberOne : _numberOneGray);
				// The right number slides in from the right edge in the same way, coloured only on
				// player 1's HUD.
				numberOneRect.x = TargetWidth + ((_player._playerNum == 1) ? pn : qn) * -_numberOne.width;
				PidGUI.DrawTexture(numberOneRect, (_player._playerNum == 1) ? _numberTwo : _numberTwoGray);
			}
		}
	
		// With _hackHideHUD set, only the active HUD draws the star and equipment icons.
		if (!_hackHideHUD || GetActiveHUD() == this)
		{
			if (_showHUDParam > 0.0f)
			{
				Color originalColor = PidGUI.color;
				PidGUI.color = new Color(1.0f, 1.0f, 1.0f, _showHUDParam);
				
				if (_player._playerNum == 1)
	            {
					// For player 1 the whole HUD is mirrored about the screen centre, which moves
					// it to the right side.
					PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(640.0f, 360.0f));
	            }
				
				// HUD gold star.
				Color fadedColor = originalColor;
				// Star counter is visible while the blur is up or the counter's own alpha is set,
				// times the overall HUD fade.
				fadedColor.a = Mathf.Max(_pb.blurSpread / _blurSpread, _starCountAlpha) * _showHUDParam;
				PidGUI.color = fadedColor;
	
				float offset = 0.075f;
				
	            if (_player._playerNum == 1)
	            {
					// A second mirror about x 96 composes with the first into a pure shift, so
					// player 1's star digits and icon are drawn unmirrored on the right.
					PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(TargetWidth * offset, 360.0f));
	            }
				
				// Star count.
				Rect starLabelRect = new Rect(0, 0, 500, 500);
				// The animated count is rounded for display, e.g. 41.6 shows 42.
				GUIContent starLabelText = new GUIContent(((int)(_starCount + 0.5f)).ToString());
				Vector2 textSize = _styleStar.CalcSize(starLabelText);
				starLabelRect.width = textSize.x;
				starLabelRect.height = textSize.y;
				// Single player right-aligns the text to x 1184; in co-op it starts at x 96, or
				// ends there for player 1.
				starLabelRect.x = TargetWidth * (MM.Get._gameManager.IsCoop() ? offset : (0.925f)) - (((_player._playerNum == 1) || !MM.Get._gameManager.IsCoop()) ? textSize.x : 0.0f);
				// Single player centres the text at y 648 minus 10; in co-op it sits near the top
				// using the target resolution.
				starLabelRect.y = !MM.Get._gameManager.IsCoop() ? ((TargetHeight * 0.9f - starLabelRect.height * 0.5f) - 10) : PidGUI.TargetResolution.y * 0.075f - starLabelRect.height * 0.25f + 4;
				_styleRegularBig.normal.textColor = fadedColor;
				PidGUI.Label(starLabelRect, starLabelText, _styleStar);
	
				// Star icon.
				float animValue = Mathf.Sin(_starCountAnimation * Mathf.PI);
				Rect starBackgroundRect = new Rect();
				// The icon pulses from 50 to 65 and back as the count rises.
				starBackgroundRect.width = scale * Mathf.Lerp(50, 65, animValue);
				starBackgroundRect.height = scale * Mathf.Lerp(50, 65, animValue);
				// The icon goes left of the text in single player and for player 1, right of it
				// otherwise.
				starBackgroundRect.x = starLabelRect.x + ((!MM.Get._gameManager.IsCoop() || (_player._playerNum == 1)) ? -starBackgroundRect.width : starLabelRect.width);
				starBackgroundRect.y = !MM.Get._gameManager.IsCoop() ? ((TargetHeight * 0.9f - starBackgroundRect.height * 0.5f) - 10) : PidGUI.TargetResolution.y * 0.075f;
				PidGUI.DrawTexture(starBackgroundRect, _textureStar);
				
				// A third mirror brings player 1 back to a single whole-HUD mirror for the
				// equipment icons.
				if (_player._playerNum == 1)
	            {
					PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(TargetWidth * offset, 360.0f));
	            }

				PidGUI.color = new Color(1.0f, 1.0f, 1.0f, _showHUDParam);
				
				// HUD equipment icons.
				fadedColor = originalColor;
				// Equipment frames share the star counter's visibility rule, using the
				// equipped-item alpha.
				fadedColor.a = Mathf.Max(_pb.blurSpread / _blurSpread, _equippedItemAlpha) * _showHUDParam;
				PidGUI.color = fadedColor;
				
				Rect frameRect = new Rect();
				frameRect.width = scale * 250;
				frameRect.height = scale * 250;
				// Negative width: x = 192 + 125 = 317 and the rect extends leftward to 67, with y
				// = -150 - 125 + 720 = 445.
				frameRect.width *= -1;
				Vector2 position = new Vector2(192, -150);
				frameRect.x = position.x * scale - frameRect.width * 0.5f;
				frameRect.y = position.y * scale - frameRect.height * 0.5f + TargetHeight;
				
				for (int i = 0; i < 2; ++i)
				{
					float animValue_ = 0.0f;
					if (i == 0)
						animValue_ = Mathf.Sin(_mainIconSizeAnimation * Mathf.PI);
					else
						animValue_ = Mathf.Sin(_secondaryIconSizeAnimation * Mathf.PI);
					
					if (_player._playerNum == 1 && i == 1)
		            {
						// Matrix is reset to the identity after the first frame, which drops
						// player 1's mirror; this restores it for the second frame.
						PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(TargetWidth * 0.5f, TargetHeight * 0.5f));
		            }
					
					// Pulses each frame up to 10% larger around its centre after an equip.
					PidGUI.ScaleAroundPivot(Vector2.one * (1 + animValue_ * 0.1f), new Vector2(frameRect.x + frameRect.width * 0.5f, frameRect.y + frameRect.height * 0.5f));

					// The first frame moves up-left by 37 and the second down-right by 37, so they
					// overlap diagonally.
					if (i == 0)
					{
						frameRect.x -= 37 * scale;
						frameRect.y -= 37 * scale;
					}
					else
					{
						frameRect.x += 37 * scale;
						frameRect.y += 37 * scale;
					}

					// Player 1 swaps slot order, so the first-drawn main frame always shows the
					// slot that triggers _mainIconSizeAnimation.
					BackpackItem item = _backpack.GetCurrentItem((_player._playerNum == 0) ? i : 1 - i);
					// Frame choice matches the grid: plain for empty, unacquired or unlimited
					// items, tagged otherwise, with cut versions for the main frame.
					if (item == null || !item._isAquired || item._isInfinite)
					{
						PidGUI.DrawTexture(frameRect, i == 0 ? _textureFrameCut : _textureFrame);
					}
					else
					{
						PidGUI.DrawTexture(frameRect, i == 0 ? _textureFrameTagCut : _textureFrameTag);
					}

					if (item != null && item._isAquired)
					{
						Rect internalRect = frameRect;
						internalRect.x += internalRect.width * 0.25f * 0.5f;
						internalRect.y += internalRect.height * 0.25f * 0.5f;
						internalRect.width -= internalRect.width * 0.25f;
						internalRect.height -= internalRect.height * 0.25f;
						// Finds the icon of a non-quest slot with the equipped type; if several
						// match, the last one wins.
						ItemSlot item_ = null;
						foreach (ItemSlot i_ in _items)
							if (i_._type == item._type && !i_._questItem)
								item_ = i_;
						
						if (_player._playerNum == 0)
						{
							// Player 0's frame has a negative width, so the icon is flipped around
							// its centre here and flipped back after drawing.
							if (internalRect.width < 0)
							{
								PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(internalRect.x + internalRect.width * 0.5f, internalRect.y + internalRect.height * 0.5f));
							}
						}
						
						if(item._isInfinite || item._count > 0)
						{
							PidGUI.DrawTexture(internalRect, item_._normal);
						}
						else
						{
							PidGUI.DrawTexture(internalRect, item_._black);
						}
						
						if (_player._playerNum == 0)
						{
							PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(internalRect.x + internalRect.width * 0.5f, internalRect.y + internalRect.height * 0.5f));
						}

						if (!item._isInfinite)
						{
							Rect tagRect = GetTagRectFromFrameRect(frameRect);
							PidGUI.DrawTexture(tagRect, _textureTag);

							Rect numberRect = GetNumberRectFromFrameRect(frameRect);

							// Only one digit texture is available per count, so counts above 9
							// show as 9.
							int x = Mathf.Min(item._count, 9);

							if (_player._playerNum == 0)
							{
	            				if (numberRect.width < 0)
								{
									PidGUI.ScaleAroundPivot(new Vector2(-1.0f, 1.0f), new Vector2(numberRect.x + numberRect.width * 0.5f, numberRect.y + numberRect.height * 0.5f));
								}

								// Player 0's digit is tilted 15 degrees around its centre; the
								// tilt is cleared when the matrix is restored after the frame.
								PidGUI.RotateAroundPivot(15, new Vector2(numberRect.x + numberRect.width * 0.5f, numberRect.y + numberRect.height * 0.5f));
							}

							PidGUI.DrawTexture(numberRect, _numbers[x]);
						}
					}

					// Position and matrix are reset so each frame applies its own 37 offset and
					// scale from the same base.
					frameRect.x = position.x * scale - frameRect.width * 0.5f;
					frameRect.y = position.y * scale - frameRect.height * 0.5f + TargetHeight;
					PidGUI.matrix = originalMatrix;
				}
			
				PidGUI.color = originalColor;
			}
		}
	}

	// Returns number texture rect from the item frame rect.
	private Rect GetNumberRectFromFrameRect(Rect frameRect)
	{
		// Digit box is 15% of the frame, at 63% across and 60% down; with the negative equipment
		// width it extends leftward.
		return new Rect()
		{
			x = frameRect.x + frameRect.width * 0.630f,
			y = frameRect.y + frameRect.height * 0.600f,
			width = frameRect.width * 0.15f,
			height = frameRect.height * 0.15f
		};
	}
				
	// Returns tag texture rect from the item frame rect.
	private Rect GetTagRectFromFrameRect(Rect frameRect)
	{
		// Fractions of a 300-unit frame: a 158 frame gives a 66.4 tag at offset 78.7, 74.3.
		return new Rect()
		{
			x = frameRect.x + frameRect.width * 149.5f / 300.0f,
			y = frameRect.y + frameRect.height * 141.0f / 300.0f,
			width = frameRect.width * 126.0f / 300.0f,
			height = frameRect.height * 126.0f / 300.0f
		};
	}

	// Renders a single number (item count).
	private void RenderItemNumber(int n, Rect r, GUIStyle style)
	{
		// r supplies only a point: the number is centred on r.x, r.y, and r's size is replaced by
		// the text size.
		GUIContent itemCount	= new GUIContent("" + n);
		Vector2 sizeCount		= style.CalcSize( itemCount );
		Rect itemCountRect		= r;
		
		itemCountRect.width		= sizeCount.x;
		itemCountRect.height	= sizeCount.y;
		itemCountRect.x			-= sizeCount.x * 0.5f;
		itemCountRect.y			-= sizeCount.y * 0.5f;

		PidGUI.Label(itemCountRect, itemCount, style);
	}
				
	// Renders two numbers (item count/item max count).
	private void RenderItemNumber(int n, int off, Rect r, GUIStyle style)
	{
		// Around the pivot r.x, r.y: a slash tilted by 20 degrees, the count up and to the left,
		// the maximum down and to the right.
		GUIContent slash		= new GUIContent("/");
		Vector2 sizeSlash		= style.CalcSize( slash );
		Rect slashRect			= r;

		slashRect.x -= sizeSlash.x * 0.5f;
		slashRect.y -= sizeSlash.y * 0.5f;
		slashRect.width			= sizeSlash.x;
		slashRect.height		= sizeSlash.y;
		// Rotation is undone right after the slash, so the numbers are drawn upright.
		PidGUI.RotateAroundPivot(20, new Vector2(r.x, r.y));
		PidGUI.Label(slashRect, slash, style);
		PidGUI.RotateAroundPivot(-20, new Vector2(r.x, r.y));

		GUIContent itemCount	= new GUIContent("" + n);
		Vector2 sizeCount		= style.CalcSize( itemCount );
		Rect itemCountRect		= r;

		itemCountRect.width		= sizeCount.x;
		itemCountRect.height	= sizeCount.y;
		itemCountRect.x			-= sizeCount.x * 1.1f;
		itemCountRect.y			-= sizeCount.y * 0.75f;

		PidGUI.Label(itemCountRect, itemCount, style);

		GUIContent itemMax		= new GUIContent("" + off);
		Vector2 sizeItemMax		= style.CalcSize( itemMax );
		Rect itemMaxRect		= r;
		
		itemMaxRect.width		= sizeItemMax.x;
		itemMaxRect.height		= sizeItemMax.y;
		itemMaxRect.x			+= sizeItemMax.x * 0.25f;
		itemMaxRect.y			-= sizeItemMax.y * 0.25f;

		PidGUI.Label(itemMaxRect, itemMax, style);
	}
				
	// Renders text with glow and automatic splits.
	private void SplitAndRenderWithGlow(Rect rect, string text, int maxChars, GUIStyle style, float ratio)
	{
		// Draws one line per chunk of at most maxChars, breaking before a space, and steps past
		// that space; e.g. "hello world" at 8 gives "hello" and then "world".
		int i = 0;
		while (i < text.Length)
		{
			int cut	  = Mathf.Min(text.Length - i, maxChars);
			string s  = GetSafeSubstring(text, i, ref cut);
			
			RenderTextWithGlow(rect, s, style, ratio);
			rect.y	  += style.lineHeight;
			
			i		  += cut + 1;
		}
	}
	
	// Slow method for getting a substring containing only whole words.
	private string GetSafeSubstring(string s, int start, ref int cut)
	{
		// While the character just after the cut is not a space, the cut shrinks by one; for
		// "hello world" from 0 with cut 8 it stops at 5.
		if (start + cut < s.Length)
			if (s.Substring(start + cut, 1) != " ")
			{
				cut = Mathf.Max(cut - 1, 1);
				return GetSafeSubstring(s, start, ref cut);
			}

		return s.Substring(start, cut);
	}
	
	// Renders string with glow (Highly destructive).
	private void RenderTextWithGlow(Rect rect, string text, GUIStyle style, float ratio)
	{
		// Empty strings draw nothing.
		if (text == string.Empty)
			return;
		
		Vector2 textSize = style.CalcSize(new GUIContent(text));
		// Wrapped text wider than the rect is measured again for height at that width.
		if (textSize.x >= rect.width && style.wordWrap)
			textSize.y = style.CalcHeight(new GUIContent(text), textSize.x);
		
		float glowWidth	 	= 25.0f * ratio;
		float glowHeight 	= 15.0f * ratio;
		Rect glowRect = new Rect();
		glowRect.width = textSize.x + glowWidth;
		glowRect.height = textSize.y + glowHeight;

		if (style.alignment == TextAnchor.MiddleCenter)
		{
			glowRect.x = rect.x + rect.width * 0.5f - glowRect.width * 0.5f;
			glowRect.y = rect.y + rect.height * 0.5f - glowRect.height * 0.5f;
		}
		else if (style.alignment == TextAnchor.MiddleLeft)
		{
			glowRect.x = rect.x - glowWidth * 0.5f;
			glowRect.y = rect.y + rect.height * 0.5f - glowRect.height * 0.5f;
		}
		else if (style.alignment == TextAnchor.MiddleRight)
		{
			glowRect.x = rect.x + glowWidth * 0.5f;
			glowRect.y = rect.y + rect.height * 0.5f - glowRect.height * 0.5f;
		}
		else if (style.alignment == TextAnchor.UpperCenter)
		{
			glowRect.x = rect.x + rect.width * 0.5f - glowRect.width * 0.5f;
			glowRect.y = rect.y;
		}
		else
		{
			// Alignments other than the four handled log a warning and leave the glow rect at the
			// origin.
			Debug.LogWarning("HUD::RenderTextWithGlow: support for " + style.alignment + " alignment is not yet implemented.");
		}

		// Caps the side inset at half the glow rect's width so the width never goes negative.
		float glowHorzValue		 = ratio * 30.0f;
		float glowHorzCut		 = Mathf.Min(glowHorzValue, glowRect.width * 0.5f);
		glowRect.x				+= glowHorzCut;
		glowRect.width			-= glowHorzCut * 2.0f;
		
		// Middle flavour.
		Rect middleRect			= new Rect();
		middleRect				= glowRect;
		middleRect.width		= glowHorzValue;
		middleRect.x			= glowRect.x - glowHorzValue;
		
		// Right flavour.
		middleRect.x			= glowRect.x + glowRect.width;
		
		// Finally, let's draw the text!
		PidGUI.Label(rect, text, style);
	}
	
	// Public function. Shows the gold star count for the given time.
	public void ShowStarCount(float time)
	{
		// Counter stays fully visible for time seconds and then fades over 1 s as Update lowers
		// the target.
		_starCountAlphaTarget = time + 1.0f;
	}
}
