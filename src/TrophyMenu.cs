/*
 * Shows a fixed 4-by-3 grid of trophy buttons with the selected trophy's name and description
 * underneath. The constructor fills the slot array from a trophy dictionary: unlocked trophies
 * come first, then visible locked ones. Start builds the UI, wires wrap-around keyboard or pad
 * navigation, and then calls UpdateTrophyViz. That method copies slot state onto the buttons and
 * lock overlays, and it does nothing until Start has set _itemsCreated. Selection is tracked by
 * slot index, which each button carries in its Custom value.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrophyMenu : MainMenuBase 
{
	const int NumColumns					    = 4;
	const int NumRows							= 3;
	/// <summary>
	/// Twelve slots; any trophies past the twelfth are dropped by AddTrophy.
	/// </summary>
	const int NumTrophies						= NumColumns * NumRows;

	static readonly string TrophyUnlockedResourcePath = "Textures/Menu/achivementLocked";
	static readonly string TrophyIconResourcePath     = "Textures/Menu/achivementIcon";
	const float TextYSpacing							= 10;
	
	const float TrophyImageWidth						= 64;
	const float TrophyImageHeight						= 64;
	const float TrophyBlockWidth						= TrophyImageWidth;
	const float TrophyBlockHeight						= TrophyImageHeight;
	const float TrophyBlockSpacingX						= 4;
	const float TrophyBlockSpacingY						= 4;
	/// <summary>
	/// Worked value: (64 + 4) * 4 + 4 = 276.
	/// </summary>
	const float TrophiesWidth							= ((TrophyBlockWidth+TrophyBlockSpacingX)*NumColumns)+TrophyBlockSpacingX;
	/// <summary>
	/// Worked value: (64 + 4) * 3 + 4 = 208.
	/// </summary>
	const float TrophiesHeight							= ((TrophyBlockHeight+TrophyBlockSpacingY)*NumRows)+TrophyBlockSpacingY;
	const float TrophiesLeft							= 502;
	const float TrophiesTop							    = 256;

	static readonly Color ColorUnlockedSelected			 = new Color(1,1,1,1);	
	static readonly Color ColorUnlockedUnselected		 = new Color(1,1,1,0.6f);
	/// <summary>
	/// Locked and unlocked buttons share tints, so locked state is shown only by the overlay
	/// texture in _buttonLocked.
	/// </summary>
	static readonly Color ColorLockedSelected			 = ColorUnlockedSelected;	
	static readonly Color ColorLockedUnselected			 = ColorUnlockedUnselected;

	/// <summary>
	/// One grid slot. _visible marks a filled slot; _data and _id persist after a slot is cleared
	/// but are ignored while _visible is false.
	/// </summary>
	private struct TrophyViz
	{
		public TrophyManager.TrophyData			_data;
		public TrophyManager.TrophyId			_id;
		public PidUITextureRect					_buttonLocked;
		public PidUIMenuButton					_buttonItem;
		public bool								_visible;
	}

	private bool								_itemsCreated;
	/// <summary>
	/// Indexed by grid slot (row * NumColumns + column), not by TrophyId.
	/// </summary>
	private TrophyViz[]							_trophies 				= new TrophyViz[NumTrophies];
	/// <summary>
	/// Slot index of the current selection, 0 until OnSelect runs; UpdateTrophyViz marks this
	/// slot's button as selected.
	/// </summary>
	private int									_selected;

	
	private Texture2D							_achievementLocked;
	private Texture2D[]							_achievementIcons;

	private PidUITextElement					_trophyName;
	private PidUITextElement					_trophyDescription;

	/// <summary>
	/// Runs before Start, so UpdateTrophyViz returns early here and only the slot data is stored
	/// until Start builds the buttons.
	/// </summary>
	public TrophyMenu (System.Collections.Generic.Dictionary<TrophyManager.TrophyId, TrophyManager.TrophyData> trophies)
	{
		UpdateTrophies(trophies);
	}

	protected override void Start()
	{
		_achievementLocked     = (Texture2D)Resources.Load(TrophyUnlockedResourcePath);
		_achievementIcons      = null;

		// Per-trophy icons are loaded only on these platforms; elsewhere _achievementIcons stays
		// null and UpdateTrophyViz falls back to the plain texture.
		if((Platform.IsPc() && Platform.IsSteam) || Platform.IsPs3())
		{
			_achievementIcons = new Texture2D[NumTrophies];
			
			for(int i = 0; i < NumTrophies; i++)
			{
				// The index is appended to the path, so icon 3 loads TrophyIconResourcePath + "3".
				_achievementIcons[i]			= (Texture2D)Resources.Load(TrophyIconResourcePath+i);
			}
		}
		
		PidUIVerticalArranger rootArranger = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea, 30,
			PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));

		rootArranger.AddElement(DefaultTextElement(GetString("item_achievements"), 0.7f, PidGUI.TitleColor));



		PidUIVerticalArranger vertArranger = rootArranger.AddElement(new PidUIVerticalArranger(new Rect(0, 0, -1, -1),	TrophyBlockSpacingY,
		                                                                                   PidUIVerticalArranger.HAlign.LEFT, PidUIVerticalArranger.VAlign.COMPRESS_TOP));

		// Each horizontal arranger holds one row. Slot i goes to arranger i / NumColumns, so slots
		// 0–3 fill the first, 4–7 the second and 8–11 the third.
		PidUIHorizontalArranger[] horArrangers = new PidUIHorizontalArranger[NumColumns];

		for(int i = 0; i < NumColumns; i++)
		{
			horArrangers[i] = vertArranger.AddElement(new PidUIHorizontalArranger(new Rect(0, 0, -1, -1), TrophyBlockSpacingX,
				                                                                                   PidUIHorizontalArranger.HAlign.COMPRESS_LEFT, PidUIHorizontalArranger.VAlign.TOP));
		}

		for(int i = 0; i < NumTrophies; i++)
		{
			_trophies[i]._buttonItem		= horArrangers[(int)(i/NumColumns)].AddElement(new PidUIMenuButton(new PidUITextureRect(PidGUI._singleColorTexture, Color.white, new Rect(0,0,TrophyImageWidth,TrophyImageHeight))));
			// The overlay is registered directly on the menu rather than in an arranger, so it
			// does not follow the button by itself; UpdateTrophyViz copies the button position
			// onto it again.
			_trophies[i]._buttonLocked		= RegisterElement(new PidUITextureRect(_achievementLocked, Color.clear, new Rect(_trophies[i]._buttonItem.Position.x,_trophies[i]._buttonItem.Position.y, _trophies[i]._buttonItem.Size.x, _trophies[i]._buttonItem.Size.y)));

			// OnSelect reads the slot index back from Custom.
			_trophies[i]._buttonItem.Custom = i;

			_trophies[i]._buttonItem.OnSelect				+= OnSelect;
			_trophies[i]._buttonItem.OnOk          			+= OnOk;
			_trophies[i]._buttonItem.OnCancel      			+= OnCancelled;
		}
		
		for(int i = 0; i < NumTrophies;i++)
		{
			int row = i/NumColumns;
			int col = i%NumColumns;
			
			// Neighbours wrap at the edges. Slot 4 (row 1, col 0) gets left = 1*4 + 3%4 = 7, right
			// = 5, down = ((1+4)%3)*4 = 8, and up = ((1+2)%3)*4 = 0; from slot 8, down wraps to
			// slot 0.
			_trophies[i]._buttonItem.LeftButton				= _trophies[((row + NumRows)%(NumRows)) * NumColumns + (col + (NumColumns - 1))%(NumColumns)]._buttonItem;					
			_trophies[i]._buttonItem.RightButton			= _trophies[((row + NumRows)%(NumRows)) * NumColumns + (col + (NumColumns + 1))%(NumColumns)]._buttonItem;					
			_trophies[i]._buttonItem.DownButton				= _trophies[((row + (NumRows + 1))%(NumRows)) * NumColumns + (col + NumColumns)%(NumColumns)]._buttonItem;					
			_trophies[i]._buttonItem.UpButton				= _trophies[((row + (NumRows - 1))%(NumRows)) * NumColumns + (col + NumColumns)%(NumColumns)]._buttonItem;	
		}
		
		PidUIVerticalArranger textArranger = rootArranger.AddElement(new PidUIVerticalArranger(new Rect(0, 0, -1, -1),	TextYSpacing,
		                                                                                        PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_TOP));
		
		// Initial texts are overwritten by OnSelect and by the final block of UpdateTrophyViz.
		_trophyName = textArranger.AddElement(DefaultTextElement(DebugMenu.LoreIpsum(48), 0.7f, PidGUI.TextColor));
		_trophyDescription  = textArranger.AddElement(DefaultTextElement(DebugMenu.LoreIpsum(150), 0.6f, PidGUI.TextColor));

		rootArranger.SetYLock(true);
		textArranger.SetYLock(true);
		
		// Must be set before UpdateTrophyViz, or the data stored by the constructor is never
		// applied to the new buttons.
		_itemsCreated = true;
		UpdateTrophyViz();
	}
	
	void OnOk(PidUIMenuButton b, Controller c)
	{
	}
	
	/// <summary>
	/// Shows the trophy in the slot whose button gained focus. Empty slots are made unselectable,
	/// so their stale _data is not shown through this path.
	/// </summary>
	void OnSelect(PidUIMenuButton b, Controller c)
	{
		int trophyId = (int)b.Custom;
		
		_trophyDescription.Text = _trophies[trophyId]._data._description;
		_trophyName.Text = _trophies[trophyId]._data._name;
		
		_selected = trophyId;
	}
	
	/// <summary>
	/// Pushes slot state onto the UI. Filled slots get tints, selectability, selection, lock
	/// overlay and picture; empty slots only become unselectable.
	/// </summary>
	void UpdateTrophyViz()
	{
		if(!_itemsCreated)
			return;
		
		for(int i = 0; i < _trophies.Length; i++)
		{
			if(_trophies[i]._visible && _trophies[i]._data != null)
			{
				_trophies[i]._buttonItem.SelectedColor   = _trophies[i]._data.IsUnlocked() ? ColorUnlockedSelected   : ColorLockedSelected;
				_trophies[i]._buttonItem.UnselectedColor = _trophies[i]._data.IsUnlocked() ? ColorUnlockedUnselected : ColorLockedUnselected;
				// Hidden trophies that are still locked cannot be focused.
				if(_trophies[i]._data._hidden && !_trophies[i]._data.IsUnlocked())
				{
					_trophies[i]._buttonItem.Selectable = false;
				}		
				else
				{
					_trophies[i]._buttonItem.Selectable = true;
				}
				
				if(i == _selected)
				{
					_trophies[i]._buttonItem.Selected = true;
				}
				else
				{
					_trophies[i]._buttonItem.Selected = false;
				}
				
				// Keeps the lock overlay on top of its button, whose position is set by the
				// arrangers after the overlay was created.
				_trophies[i]._buttonLocked.Position = _trophies[i]._buttonItem.Position;
				
				if(_trophies[i]._data.IsUnlocked())
				{
					// A clear tint hides the lock texture; white shows it over a locked trophy.
					_trophies[i]._buttonLocked.Tint = Color.clear;			
				}
				else
				{
					_trophies[i]._buttonLocked.Tint = Color.white;
				}
				
				
				// Picture choice: the trophy's own picture first, then the platform icon indexed
				// by TrophyId if it is in range, otherwise the plain single-colour texture.
				if(_trophies[i]._data._picture != null)
				{
					((PidUITextureRect)_trophies[i]._buttonItem.SubElement).Texture = _trophies[i]._data._picture;
				}
				else if(_achievementIcons != null && (int)_trophies[i]._id < _achievementIcons.Length)
				{
					((PidUITextureRect)_trophies[i]._buttonItem.SubElement).Texture = _achievementIcons[(int)_trophies[i]._id];
				}
				else
				{
					((PidUITextureRect)_trophies[i]._buttonItem.SubElement).Texture = PidGUI._singleColorTexture;
				}		
			}
			else
			{
				_trophies[i]._buttonItem.Selectable = false;
			}
		}
		
		// Refreshes the text for the stored selection, since the data may have changed since the
		// last OnSelect.
		if(_trophies[_selected]._visible && _trophies[_selected]._data != null)
		{
			_trophyDescription.Text = _trophies[_selected]._data._description;
			_trophyName.Text = _trophies[_selected]._data._name;
		}
	}

	/// <summary>
	/// Puts the trophy into the first free slot. When all twelve are taken, it returns without
	/// storing anything.
	/// </summary>
	void AddTrophy(TrophyManager.TrophyId id, TrophyManager.TrophyData data)
	{
		for(int i = 0; i < NumTrophies; i++)
		{
			if(!_trophies[i]._visible)
			{
				_trophies[i]._visible	  = true;
				_trophies[i]._data        = data;
				_trophies[i]._id          = id;

				return;
			}
		}
	}

	/// <summary>
	/// Rebuilds slot contents. All slots are cleared first; then unlocked trophies are placed in
	/// TrophyId order, followed by locked ones that are not hidden. Example: unlocked {5, 2} and
	/// locked visible {1} give slot 0 = 2, slot 1 = 5, slot 2 = 1.
	/// </summary>
	void UpdateTrophies(Dictionary<TrophyManager.TrophyId, TrophyManager.TrophyData> trophies)
	{
		for(int i = 0; i < _trophies.Length; i++)
		{
			_trophies[i]._visible = false;
		}

		// SortedDictionary orders entries by the TrophyId key, which fixes the slot order within
		// each group.
		SortedDictionary<TrophyManager.TrophyId, TrophyManager.TrophyData> sortedTrophys = new SortedDictionary<TrophyManager.TrophyId, TrophyManager.TrophyData>();

		foreach(KeyValuePair<TrophyManager.TrophyId, TrophyManager.TrophyData> kvp in trophies)
		{
			if(kvp.Value.IsUnlocked())
			{
				sortedTrophys.Add(kvp.Key, kvp.Value);
			}
		}

		foreach(KeyValuePair<TrophyManager.TrophyId, TrophyManager.TrophyData> kvp in sortedTrophys)
		{
			AddTrophy(kvp.Key, kvp.Value);
		}

		// The same dictionary is reused for the second group.
		sortedTrophys.Clear();
		
		foreach(KeyValuePair<TrophyManager.TrophyId, TrophyManager.TrophyData> kvp in trophies)
		{
			if(!kvp.Value.IsUnlocked() && !kvp.Value._hidden)
			{
				sortedTrophys.Add(kvp.Key, kvp.Value);
			}
		}
		
		foreach(KeyValuePair<TrophyManager.TrophyId, TrophyManager.TrophyData> kvp in sortedTrophys)
		{
			AddTrophy(kvp.Key, kvp.Value);
		}
		
		sortedTrophys.Clear();

		UpdateTrophyViz();
	}
}
