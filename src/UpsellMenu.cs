/*
 * Runs a timed upsell screen synced to music. TryStart finds a scene UpsellMenuResources, builds a
 * 4-by-4 popup grid, starts the music and creates a hidden menu. If no resources are found, Start
 * loads the main-menu level, and VisibleUpdate keeps retrying TryStart until _started is set.
 * VisibleUpdate reveals popups in batches as playback passes sample thresholds. After the last
 * batch, it fades the menu in and cycles between a title phase (_currentAdvertisementImage == -1)
 * and each advertisement image in turn. Close fades the music and returns to the main-menu level.
 */
using UnityEngine;

public class UpsellMenu : FadingMenu<BlendFader> 
{
	/// <summary>
	/// Timings in seconds. An advertisement lasts AdvertisementTotal = 1 + 14 + 1 = 16, and the
	/// title lasts TitleTotal = 1 + 5 + 1 = 7.
	/// </summary>
	private const float			AdvertisementFadeIn				= 1;
	private const float			TitleDisplay					= 5;
	private const float			AdvertisementDisplay			= 14;
	private const float			AdvertisementFadeOut			= 1;
	private const float			AdvertisementTotal				= 16;
	private const float			TitleTotal						= 7;
	public	const float			FadeTime 						= 1.5f;
	/// <summary>
	/// Small enough that popups reach full size almost at once.
	/// </summary>
	private const float			PopupAppearTime 				= 0.01f;
	private const float			MenuAppearTime 					= 1;
	private const int			NumHorizontalImages 			= 4;
	private const int			NumVerticalImages 				= 4;
	private const int			NumPopups 						= NumHorizontalImages * NumVerticalImages;
	private const float			PopupsYAdjustment			 	= -10;
	/// <summary>
	/// The popup grid spans 4 * 256 = 1024 by 4 * 144 = 576 units.
	/// </summary>
	private static readonly Vector2 PopupSize					= new Vector2(256, 144);
	private static readonly Vector2 AdvertisementImageSize      = new Vector2(512, 512);

	private PopupImage[]		_popupImages;
	
	/// <summary>
	/// Playback positions, in samples, compared against the music source's timeSamples; each entry
	/// unlocks the matching NumActivateImages batch.
	/// </summary>
	private static readonly int[]	  ActivateSamples		    = {73308, 79521, 85447, 91105, 97088, 103052, 109118, 115081, 121045, 127008, 133300, 139346, 144982};
	/// <summary>
	/// Batch sizes sum to 16, equal to NumPopups, so every popup has appeared once the last
	/// threshold is passed.
	/// </summary>
	private static readonly int[]     NumActivateImages		    = { 1,    1,     1,     2,     1,     1,     2,     1,     1,     2,     1,     1,     1};

	private int 							_currentActivateSample;

	private AdvertisingImage[]              _advertisementImages;

	private AudioClip               _musicClip;
	private AudioClip               _musicClipLoop;				
	private AudioObject			    _musicObject;
	private AudioObject				_musicObjectQueue;
	private AudioType				_audioType;
	private PidUIHorizontalSelection        _menu;

	/// <summary>
	/// Positive infinity means "not started" for this and the other time fields below.
	/// </summary>
	private float						   _menuAppearTime = float.PositiveInfinity;

	/// <summary>
	/// -1 is the popup/title phase; 0 and above index the advertisement being shown.
	/// </summary>
	private int						_currentAdvertisementImage	= -1;
	private float					_currentAdvertisementBegin 	= float.PositiveInfinity;

	private float						_bgAlpha;
	private bool						_started;

	public UpsellMenu()
	{
		AppearTime		= 0.001f;
		BackgroundColor = Color.clear;
	}

	public override bool IsModal { get { return false; } }
	public override bool PlayAmbiance { get { return false; } }
	
	protected override void Start()
	{
		// TryStart can still succeed later, because VisibleUpdate retries it while _started is
		// false.
		if(!TryStart())
			MM.Get._levelManager.LoadLevel("Level_0_0_0_MainMenu");
	}
	
	private bool TryStart()
	{
		UpsellMenuResources resources = (UpsellMenuResources)Object.FindObjectOfType(typeof(UpsellMenuResources));
		
		if(resources == null)
		{
			return false;
		}
		
		_popupImages = new PopupImage[NumPopups];
		
		// Centres the grid in the UI area: x = xMin + (width - 1024) / 2 and y = yMin + (height -
		// 576) / 2 - 10.
		Vector2 baseCorner = new Vector2(PidGUI.UIArea.xMin + (PidGUI.UIArea.width - (NumHorizontalImages) * PopupSize.x) * 0.5f,
		                                 PidGUI.UIArea.yMin + (PidGUI.UIArea.height - (NumVerticalImages) * PopupSize.y) * 0.5f + PopupsYAdjustment);
									
		for(int i = 0; i < NumPopups; i++)
		{		
			_popupImages[i]._tAppear		= float.PositiveInfinity;			
			// Row-major placement: popup 5 is column 1, row 1, at (base.x + 256, base.y + 144).
			_popupImages[i]._finalArea      = new Rect(baseCorner.x + (i%NumHorizontalImages)*PopupSize.x,
			                                           baseCorner.y + (i/NumHorizontalImages)*PopupSize.y,
			                                           		                              PopupSize.x,         PopupSize.y);
			
			// Each popup starts at zero size and clear, so it stays invisible until its _tAppear
			// is set. resources._popUpImages must hold at least NumPopups textures.
			_popupImages[i]._e				= RegisterElement(new PidUITextureRect(resources._popUpImages[i], Color.clear, new Rect(0, 0, 0, 0)));
		}
		
		_musicClip						    = resources._appearClip;
		_musicClipLoop                      = resources._appearClipLoop;
		_musicObject						= MM.Get._audioManager.PlayMusic(_musicClip, _musicClipLoop, 0, true, true);
		_musicObject.Category				= AudioType.Category.UpsellMusic;
		_musicObject._aoInQueue.Category    = AudioType.Category.UpsellMusic;
		// Kept so that VisibleUpdate can take over the queued object once _musicObject compares
		// equal to null.
		_musicObjectQueue					= _musicObject._aoInQueue;
			
		MM.Get._audioManager.TurnOffCategory(AudioType.Category.Ambience, 0.5f);

		PidUIVerticalArranger arranger = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea, 
		                                                                           30, 
		                                                                           PidUIVerticalArranger.HAlign.CENTER,
		                                                                           PidUIVerticalArranger.VAlign.COMPRESS_BOTTOM));

		_menu          = arranger.AddElement(MainMenuBase.DefaultHorizontalMenu(0.7f));	
		_menu.OnCancelled  += OnCancelled;
		
		_menu.AddButton(MainMenuBase.GetString("item_return", Localize.Type.Menu), OnCancelled);
		
		// The buy button exists only off PC and starts selected there; the quit button is left out
		// on PS3.
		if(Platform.IsPc() == false)
		{
			_menu.SetSelection(_menu.AddButton(MainMenuBase.GetString("item_buygame", Localize.Type.Menu), OnUnlock), null);
		}
		
		if(Platform.IsPs3() == false)
		{
			_menu.AddButton(MainMenuBase.GetString("item_quit", Localize.Type.Menu), OnQuit);		
		}

		// The menu stays invisible, and InternalUpdate withholds input, until the fade starting at
		// _menuAppearTime passes half alpha.
		_menu.Tint = Color.clear;
		
		_advertisementImages	   = new AdvertisingImage[resources._advertisementImages.Length];
		
		for(int i = 0; i < _advertisementImages.Length; i++)
		{
			// Each advertisement gets its own arranger covering the popup grid area: image on one
			// side, text on the other.
			PidUIHorizontalArranger hArrange = RegisterElement(new PidUIHorizontalArranger(new Rect(baseCorner.x, baseCorner.y, NumHorizontalImages * PopupSize.x, NumVerticalImages * PopupSize.y), 
		                                                                         10, 
		                                                                         PidUIHorizontalArranger.HAlign.FILL_CENTER,
		                                                                         PidUIHorizontalArranger.VAlign.CENTER));
			
			_advertisementImages[i]._image	   = hArrange.AddElement(new PidUITextureRect(resources._advertisementImages[i], Color.clear, new Rect(0,0,AdvertisementImageSize.x,AdvertisementImageSize.y)));
			// The text key is zero-padded, so index 0 reads "upsell_advertisement_01". The text
			// box width is 1024 - 512 - 15 = 497.
			_advertisementImages[i]._text	   = hArrange.AddElement(new PidUITextElement(new TextBoxFormatter(Localize.Get("upsell_advertisement_" + string.Format("{0:D2}",i+1), Localize.Type.General),
		                                                                     	    MM.Get._menuManager.GetStyle("medium italic"),
			    	    		                                                        Vector2.one * 0.6f,
			        	                                                                NumHorizontalImages * PopupSize.x - AdvertisementImageSize.x - 15, NumVerticalImages * PopupSize.y,
			                                                         		            400, 0),
		                                                           	                   Color.clear, Vector2.zero));
		}

		_started = true;
		return true;
	}
	
	public override void Render()
	{
		// The full-screen backdrop is drawn under the menu elements and only while its alpha is
		// above zero.
		if(_bgAlpha > 0)
		{
			PidGUI.DrawRect(PidGUI.ScreenArea, new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g, PidGUI.BackgroundColor.b, _bgAlpha));
		}

		base.Render();
	}
	
	private static Vector2 GetPopupSize(float t)
	{
		return t * PopupSize;
	}
	
	private static float GetPopupVisibility(float t)
	{
		return t;
	}
	
	/// <summary>
	/// Linear fade in over the first second and fade out over the last. Examples: t = 0.5 gives
	/// 0.5, t = 15.5 gives (16 - 15.5) / 1 = 0.5, and anything between 1 and 15 gives 1.
	/// </summary>
	private static float GetAdvertisementVisibility(float t)
	{
		if(t < AdvertisementFadeIn)
		{
			return Mathf.Clamp01(t / AdvertisementFadeIn);
		}
		else if(t > AdvertisementTotal - AdvertisementFadeOut)
		{
			return Mathf.Clamp01((AdvertisementTotal - t) / AdvertisementFadeOut);
		}
		else
		{
			return 1;
		}
	}
	
	/// <summary>
	/// Same shape over the 7-second title window: full from 1 to 6, and t = 6.5 gives 0.5.
	/// </summary>
	private static float GetTitleVisibility(float t)
	{
		if(t < AdvertisementFadeIn)
		{
			return Mathf.Clamp01(t / AdvertisementFadeIn);
		}
		else if(t > TitleTotal - AdvertisementFadeOut)
		{
			return Mathf.Clamp01((TitleTotal - t) / AdvertisementFadeOut);
		}
		else
		{
			return 1;
		}
	}

	public override void InternalUpdate(Controller c)
	{
		Controller controllerToUse;
		
		// Input is withheld until the menu is at least half faded in, so buttons cannot be pressed
		// while unseen.
		if(_menu != null && _menu.Tint.a < 0.5f)
		{
			controllerToUse = null;
		}
		else
		{
			controllerToUse = c;
		}
		
		base.InternalUpdate(controllerToUse);
	}

	protected override void VisibleUpdate(Controller c)
	{
		// The retry takes a whole frame; animation begins on the following call.
		if(!_started)
		{
			TryStart();
			
			return;
		}
		
		if(MM.Get.InGameState() == false || MM.Get._menuManager.MenuCount() > 1)
		{
			if(_bgAlpha < 1 && _musicObject != null)
			{
				// The backdrop follows playback time and becomes fully opaque 0.5 seconds into the
				// music.
				_bgAlpha = Mathf.Clamp01(_musicObject._source.time * 2);
			}
			else if(MM.Get.InGameState() == false && _musicObject == null)
			{
				_bgAlpha = 1;
			}
		}

		if(_currentAdvertisementImage == -1)
		{
			if(_musicObject == null && _musicObjectQueue != null)
			{
				_musicObject		= _musicObjectQueue;
				_musicObjectQueue	= null;
			}
			
			
			if(_currentActivateSample < NumActivateImages.Length)
			{
				// With no music object, the clock check is skipped and one batch is released per
				// update.
				if(_musicObject == null || _musicObject._source.timeSamples > ActivateSamples[_currentActivateSample])
				{
					int numToAppear = NumActivateImages[_currentActivateSample];
					
					_currentActivateSample++;
					
					for(int i = 0; i < _popupImages.Length; i++)
					{
						if(numToAppear <= 0)
							break;
						
						if(float.IsPositiveInfinity(_popupImages[i]._tAppear))
						{
							_popupImages[i]._tAppear = Time.realtimeSinceStartup;
							numToAppear--;
						}
					}
					
					if(_currentActivateSample >= NumActivateImages.Length)
					{
						// The start is backdated by AdvertisementFadeIn, so the title phase begins
						// at t = 1 and the popups stay at full alpha instead of fading in again.
						_currentAdvertisementBegin = Time.realtimeSinceStartup - AdvertisementFadeIn;
						
						_menuAppearTime = Time.realtimeSinceStartup;
					}
				}
			}

			for(int i = 0; i < _popupImages.Length; i++)
			{
				if(!float.IsPositiveInfinity(_popupImages[i]._tAppear))
				{
					// Popups are resized only until they reach PopupSize; at t = 1, GetPopupSize
					// returns exactly PopupSize.
					if(_popupImages[i]._e.Size != PopupSize)
					{
						float t = Mathf.Clamp01((Time.realtimeSinceStartup - _popupImages[i]._tAppear) / PopupAppearTime);
					
						Vector2 size = GetPopupSize(t);
					
					
						_popupImages[i]._e.SetSize(size);
						// Keeps the growing popup centred in its final cell.
						_popupImages[i]._e.Position = new Vector2(_popupImages[i]._finalArea.xMin + (_popupImages[i]._finalArea.width  - size.x) * 0.5f, 
						                                          _popupImages[i]._finalArea.yMin + (_popupImages[i]._finalArea.height  - size.y) * 0.5f); 
					
						_popupImages[i]._e.Tint = new Color(1,1,1, GetPopupVisibility(t));
					}
				}
			}
			
			if(!float.IsPositiveInfinity(_currentAdvertisementBegin))
			{
				float t = Time.realtimeSinceStartup - _currentAdvertisementBegin;
				
				float alpha = 0;
				
				// The title phase ends after TitleTotal, 6 seconds after the last batch because of
				// the 1-second backdate. Then (-1 + 1) % (n + 1) = 0 starts advertisement 0; with
				// no advertisements the result equals n, so the title phase repeats.
				if(t > TitleTotal)
				{
					_currentAdvertisementImage = (_currentAdvertisementImage + 1)%(_advertisementImages.Length + 1);
					if(_currentAdvertisementImage == _advertisementImages.Length)
					{
						_currentAdvertisementImage = -1;
					}
					
					_currentAdvertisementBegin = Time.realtimeSinceStartup;
					
					alpha = 0;
				}
				else
				{
					alpha = GetTitleVisibility(t);
				}
				
				for(int i = 0; i < _popupImages.Length; i++)
				{
					// This overrides the popup tint set above, so all popups fade together with
					// the title timing.
					_popupImages[i]._e.Tint = new Color(1,1,1, alpha);
				}
				
				for(int i = 0; i < _advertisementImages.Length; i++)
				{
					_advertisementImages[i]._text.Tint  = new Color(1,1,1,0);
					_advertisementImages[i]._image.Tint = new Color(1,1,1,0);
				}
			}
		}
		else
		{
			// Popups are kept hidden while an advertisement plays.
			for(int i = 0; i < _popupImages.Length; i++)
			{
				if(_popupImages[i]._e.Tint.a != 0)
				{
					_popupImages[i]._e.Tint = new Color(1,1,1,0);
				}
			}
			
			for(int i = 0; i < _advertisementImages.Length; i++)
			{
				if(i == _currentAdvertisementImage)
				{
					float t = Time.realtimeSinceStartup - _currentAdvertisementBegin;
					
					float alpha = 0;
					
					if(t > AdvertisementTotal)
					{
						// After 16 seconds the cycle moves to the next image. Past the last one it
						// returns to -1, and the title restarts from t = 0, so it fades in. With
						// two images the order is -1, 0, 1, -1.
						_currentAdvertisementImage = (_currentAdvertisementImage + 1)%(_advertisementImages.Length + 1);
						if(_currentAdvertisementImage == _advertisementImages.Length)
						{
							_currentAdvertisementImage = -1;
						}
						
						_currentAdvertisementBegin = Time.realtimeSinceStartup;
						
						alpha = 0;
					}
					else
					{
						alpha = GetAdvertisementVisibility(t);
					}
					
					// Text uses the theme colour, carrying the same alpha as the image.
					var textColor	   = PidGUI.TextColor;
					textColor.a		   = alpha;
					
					_advertisementImages[i]._image.Tint = new Color(1,1,1,alpha);
					_advertisementImages[i]._text.Tint = textColor;
				}
				else
				{
					_advertisementImages[i]._image.Tint = new Color(1,1,1,0);
					_advertisementImages[i]._text.Tint  = new Color(1,1,1,0);
				}
			}
		}

		if(!float.IsPositiveInfinity(_menuAppearTime))
		{
			if(_menu.Tint.a < 1)
			{
				// The menu and the window background fade in together over MenuAppearTime and stop
				// updating once the menu alpha reaches 1.
				_menu.Tint  = new Color(1,1,1,Mathf.Clamp01((Time.realtimeSinceStartup - _menuAppearTime) / MenuAppearTime));
				var bgColor		= PidGUI.BackgroundColor;
				bgColor.a		= Mathf.Clamp01((Time.realtimeSinceStartup - _menuAppearTime) / MenuAppearTime);
				BackgroundColor = bgColor;
			}
		}
		
		base.VisibleUpdate(c);
	}
	
	private void OnCancelled(PidUIMenuButton button, Controller c)
	{
		Complete();
	}

	/// <summary>
	/// Music is faded before leaving; the main-menu load runs either after the game state is left
	/// or straight away.
	/// </summary>
	public override void Close()
	{
		MM.Get._audioManager.TurnOffCategory(AudioType.Category.UpsellMusic, 0.5f);

		if(MM.Get.InGameState())
		{
			MM.Get.LeaveGameState(OnLeftGameState);	
		}
		else
		{
			OnLeftGameState();
		}

		base.Close();
	}

	private static void OnLeftGameState()
	{
		// Avoids reloading the main menu when it is already the current level.
		if(MM.Get._levelManager.CurrentLevel != "Level_0_0_0_MainMenu")
		{		
			MM.Get._levelManager.LoadLevel("Level_0_0_0_MainMenu");	
		}
	}
	
	private void OnUnlock(PidUIMenuButton button, Controller c)
	{
		// Expects a MenuController whose Parent is a VirtualController; either cast throws for
		// other controller types.
		var mc = (MenuController)c;
		var parent = (VirtualController)mc.Parent;
		int cont = MM.Get._menuManager.GetControllerUser(parent);
		MM.Get._userManager.PurchaseGame(cont);
	}
	
	private void OnQuit(PidUIMenuButton button, Controller c)
	{
		Application.Quit();
	}

	private struct AdvertisingImage
	{
		public PidUITextureRect   _image;
		public PidUITextElement   _text;
	}
	
	private struct PopupImage
	{
		public float 										_tAppear;
		public Rect 										_finalArea;
		public PidUITextureRect  							_e;
	}
}
