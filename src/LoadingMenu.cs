/*
 * Draws an opaque full-screen loading screen: each Render call fills the background at the current
 * Fade alpha, spawns stars at random intervals, fades each star in and out, and then shows a
 * centered localized loading message over a black overlay. Stars are placed by rejection sampling,
 * so new stars tend to avoid existing ones. Start must run before Render, because it loads the
 * star texture, builds the text element and sets the timers. The static current-menu reference is
 * set in Start and cleared in Complete, and the IsLoadingTextFullyVisible property reads it.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingMenu : FadingMenu<BlendFader>
{
	public 		LoadingMenu()
	{
		PlayMenuSounds = true;
	}

	private static readonly string 	StarTexture = "Textures/HUD/MenuLoadingStar";
	
	private const float LOADING_TEXT_APPEAR_DELAY = 6.0f;
	private const float LOADING_TEXT_VISIBLE_TIME = 10.0f;
	private const float LOADING_TEXT_APPEAR_TIME = 1f;
	private const float LOADING_TEXT_DISAPPEAR_TIME = 1f;
	private const float LOADING_TEXT_DELAY = 0.0f;
	
	private const float LOADING_TEXT_APPEAR = 1.0f;
	
	private const float STAR_VISIBLE_TIME_MIN = 4.0f;
	private const float STAR_VISIBLE_TIME_MAX = 4.0f;
	private const float STAR_APPEAR_TIME_RELATIVE = 0.25f;
	private const float STAR_APPEAR_ALPHA = 0.0f;
	private const float STAR_FULL_ALPHA = 1.0f;
	private const float STAR_DISAPPEAR_TIME_RELATIVE = 0.75f;
	private const float STAR_DISAPPEAR_ALPHA = 0.0f;
	private const float STAR_SPAWN_FREQUENCY_MIN = 0.5f;
	private const float STAR_SPAWN_FREQUENCY_MAX = 1.5f;
	private const float STAR_SIZE_MIN = 80.0f;
	private const float STAR_SIZE_MAX = 80.0f;
	private const float STAR_SPAWN_HATE_RANGE = 500.0f;
	private const float STAR_SPAWN_HATE_EXPONENT = 4.0f;
	
	private const float EDGE_PADDING = 50.0f;
	
	private static LoadingMenu _currentMenu = null;
	private float _nextSpawn = 0.0f;
	private float _appearTime;
	private PidUITextElement _loadingText;
	private Texture2D _starTexture;
	
	private List<Star> _stars = new List<Star>();

	/// <summary>
	/// True once more than LOADING_TEXT_APPEAR (1s) has passed since Start on the current menu,
	/// which is when the text's one-second fade-in has finished. False when no loading menu is
	/// current.
	/// </summary>
	public static bool IsLoadingTextFullyVisible
	{
		get 
		{
			if (_currentMenu != null)
			{
				return _currentMenu._appearTime + LOADING_TEXT_APPEAR < Time.realtimeSinceStartup;
			}
			else
			{
				return false;
			}
		}
	}

	private class Star
	{
		public float _despawnTime;
		public float _visibleTime;
		
		public Vector2 _location;
		public Vector2 _size;
		public Color _color;
	}

	private static float AppearCurve(float x)
	{
		return x;
	} 

	private static float DisappearCurve(float x)
	{
		return x;
	}

	/// <summary>
	/// Multiplies one factor per existing star: (min(dist, 500) / 500)^4. For example, a star 250
	/// away gives 0.5^4 = 0.0625, a star at 0 gives 0, and stars 500 or more away give 1. With no
	/// stars the result is 1, so any location is accepted.
	/// </summary>
	private float SpawnProbability(Vector2 loc) 
	{
		float prob = 1.0f;
		foreach(Star star in _stars)
		{
			float dist = (star._location - loc).magnitude;
			prob *= Mathf.Clamp01(Mathf.Pow(Mathf.Clamp(dist, 0, STAR_SPAWN_HATE_RANGE) / STAR_SPAWN_HATE_RANGE, STAR_SPAWN_HATE_EXPONENT));
		}
		return prob;
	}
	
	/// <summary>
	/// timeBeforeDespawn is the spawn time. With a visible time of 4s and a spawn at 10, the star
	/// fades in from 10 to 11 (25%) and fades out from 11 to 14 (75%), so the full-alpha branch is
	/// empty. At t=12.5, dt=0.5 gives alpha 0.5. Returns false at or after despawn so the caller
	/// removes the star.
	/// </summary>
	private static bool UpdateStar(Star star, float t) 
	{
		float visibleTime = star._visibleTime;
		float appearTime = visibleTime * STAR_APPEAR_TIME_RELATIVE;
		float disappearTime = visibleTime * STAR_DISAPPEAR_TIME_RELATIVE;
		float timeBeforeDespawn = star._despawnTime - visibleTime;
		
		if (t < timeBeforeDespawn)
		{
			star._color = Color.clear;
		}
		else if (t >= timeBeforeDespawn && t < timeBeforeDespawn + appearTime) 
		{
			float tt = (t - timeBeforeDespawn) / appearTime;
			star._color = Color.white;
			star._color.a = AppearCurve(tt) * STAR_FULL_ALPHA;
		}
		else if (t >= timeBeforeDespawn + appearTime && t < star._despawnTime - disappearTime)
		{
			star._color = Color.white;
			star._color.a = STAR_FULL_ALPHA;
		}
		else if (t >= star._despawnTime - disappearTime && t < star._despawnTime)
		{
			float dt = (t - (star._despawnTime - disappearTime)) / disappearTime;
			star._color = Color.white;
			star._color.a = DisappearCurve(1 - dt) * STAR_FULL_ALPHA;
		}
		else
		{
			star._color = Color.clear;
			return false;
		}
		return true;
	}
	
	public override bool Transparent {
		get {
			return false;
		}
	}
	
	public void Complete()
	{
		_currentMenu = null;
		base.Complete();
	}
	
	protected override void Start()
	{
		_currentMenu = this;
		_nextSpawn = Time.realtimeSinceStartup;
		
		_starTexture = (Texture2D) Resources.Load(StarTexture, typeof(Texture2D));
		
		_appearTime = Time.realtimeSinceStartup;

		_loadingText = MainMenuBase.DefaultTextElement(MainMenuBase.GetString("info_loading_message2", Localize.Type.System), 0.6f);
		_loadingText.Position = new Vector2(PidGUI.UIArea.xMin + PidGUI.UIArea.width*0.5f - _loadingText.Size.x * 0.5f, PidGUI.UIArea.yMin + PidGUI.UIArea.height*0.5f - _loadingText.Size.y * 0.5f);
	}
	
	private void SpawnStar()
	{
		Star star = new Star();

		// The minimum and maximum are equal, so every star is 80 units.
		float sizeMag = Random.Range(STAR_SIZE_MIN, STAR_SIZE_MAX);
		star._size = new Vector2(sizeMag, sizeMag);

		bool spawned = false; 
		// Rejection sampling: pick a random point that keeps the whole star at least EDGE_PADDING
		// inside the screen, then accept it with the SpawnProbability of that point. If all 10000
		// tries are rejected, the star is dropped.
		for (int i = 0; i < 10000; ++i) 
		{		
			star._location = new Vector2(Random.Range(EDGE_PADDING + star._size.x * 0.5f, PidGUI.AbsoluteWidth - star._size.x * 0.5f - EDGE_PADDING), 
				Random.Range(EDGE_PADDING + star._size.y * 0.5f, PidGUI.AbsoluteHeight - star._size.y * 0.5f - EDGE_PADDING));
		
			float rand = Random.Range(0.0f, 1.0f);
			if (rand <= SpawnProbability(star._location))
			{
				spawned = true;
				break;
			}
		}
		
		if (!spawned) 
		{
			return;
		}

		star._visibleTime = Random.Range(STAR_VISIBLE_TIME_MIN, STAR_VISIBLE_TIME_MAX);
		// Despawn time is now plus the visible time, which makes UpdateStar treat now as the start
		// of the fade-in.
		star._despawnTime = Time.realtimeSinceStartup + star._visibleTime;
		star._color = Color.clear;
		
		_stars.Add(star);
	}
	
	protected override void VisibleUpdate(Controller c)
	{
	}
	
	protected override void VisibleRender()
	{
	}
	
	public override void Render()
	{
		PidGUI.DrawRect(new Rect(0, 0, PidGUI.AbsoluteWidth, PidGUI.AbsoluteHeight), new Color(PidGUI.BackgroundColor.r, PidGUI.BackgroundColor.g, PidGUI.BackgroundColor.b, Fade));
		float t = Time.realtimeSinceStartup;
		// The loop catches up. If several spawn intervals passed since the last frame, one star is
		// spawned per missed interval.
		while (_nextSpawn < t) 
		{	
			SpawnStar();	
			_nextSpawn += Random.Range(STAR_SPAWN_FREQUENCY_MIN, STAR_SPAWN_FREQUENCY_MAX);
		}

		// The global draw color is saved here and restored at the end, because each star
		// overwrites it.
		Color clz = PidGUI.color;
		
		// The loop walks a copy so dead stars can be removed from _stars during the loop.
		List<Star> deadList = new List<Star>(_stars);
		foreach (Star star in deadList)
		{
			bool alive = UpdateStar(star, t);
			if (!alive) 
			{
				_stars.Remove(star);
				continue;
			}

			// Scaling by Fade makes the stars fade together with the menu's own transition.
			star._color.a *= Fade;

			PidGUI.color = star._color;
			Rect rect = new Rect(star._location.x - star._size.x*0.5f, star._location.y - star._size.y*0.5f, star._size.x, star._size.y);
			PidGUI.DrawTexture(rect, _starTexture, ScaleMode.StretchToFill, true);
		}

		if (_appearTime < Time.realtimeSinceStartup)
		{
			// Ramps up over LOADING_TEXT_APPEAR_TIME after Start but never exceeds the menu Fade.
			// The overlay behind the text reaches at most half opacity.
			float visibleFade = Mathf.Min(Fade, (Time.realtimeSinceStartup - _appearTime) / LOADING_TEXT_APPEAR_TIME);
			PidGUI.matrix = Matrix4x4.identity;
			PidGUI.DrawRect(PidGUI.ScreenArea, new Color(0, 0, 0, visibleFade * 0.5f));
			_loadingText.Tint = new Color(PidGUI.TextColor.r, PidGUI.TextColor.g, PidGUI.TextColor.b, visibleFade);
			_loadingText.Render();
		}

		PidGUI.color = clz;
	}
}
