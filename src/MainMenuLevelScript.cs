/*
 * Runs the startup screen sequence and forwards timing to MM.Get every frame. While
 * MainMenu.SplashComplete is false and no menu is open, Update pushes a rating screen chosen from
 * the platform settings, or skips straight to its completion. Rating completion starts the chain
 * of startup splashes. Each splash's completion pushes the next one until the array is used up,
 * then sets the flag, which stops Update from restarting the chain.
 */
using UnityEngine;

public class MainMenuLevelScript : MonoBehaviour
{
	public Texture2D[] _startupSplash;
	public Texture2D _pidTitleSplash;
	public Texture2D _pidUpsell;

	public Texture2D _esrbRatingImage;
	public Texture2D _pegiRatingImage;

	public float _splashTime = 3f;
	private float _esrbRatingTime = 6f;
	private float _pegiRatingTime = 6f;

	private int _splashShownIndex = 0;
	
	
	void OnGUI() {
		MM.Get.OnGUI();
	}


	void Start() {	
		MM.Get._userManager.GetIsTrial(OnKnowIfTrial);
	}
	
	void OnKnowIfTrial() {
		
	}
	
	/// <summary>
	/// Chained as every splash's completion callback, and _splashShownIndex already points past the
	/// image just shown. With three images, ShowSplash(0) shows index 0, and the callbacks then
	/// show 1 and 2 before setting the flag.
	/// </summary>
	void OnMenuSplashComplete(MenuBase m) {
		if (_splashShownIndex < _startupSplash.Length) {
			ShowSplash(_splashShownIndex);
		}
		else {
			MainMenu.SplashComplete = true;
		}
	}
	
	void OnRatingsComplete(MenuBase m) {
		ShowSplash(0);
	}
	
	void ShowSplash(int i) {
		MM.Get._menuManager.PushMenu(new SimpleSplashMenu(_startupSplash[i], _splashTime, true), OnMenuSplashComplete);
		++_splashShownIndex;
	}
	
	private bool ShowPegi()
	{
		// A rating screen is only chosen on PS3, and RATING_LOGO decides which one. Update tests
		// PEGI before ESRB.
		if(Platform.IsPs3() && PS3Settings.RATING_LOGO == "PEGI")
			return true;

		return false;
	}
	
	private bool ShowESRB()
	{
		if(Platform.IsPs3() && PS3Settings.RATING_LOGO == "ESRB")
			return true;

		return false;
	}
	
	void Update()
	{
		// The IsMenuOpen check stops a new rating screen from being pushed every frame while one
		// is on screen.
		if (!MainMenu.SplashComplete && !MM.Get._menuManager.IsMenuOpen()) {
			if(ShowPegi())
			{
				MM.Get._menuManager.PushMenu(new SimpleSplashMenu(_pegiRatingImage, _pegiRatingTime, false), OnRatingsComplete);
			}
			else if(ShowESRB())
			{
				MM.Get._menuManager.PushMenu(new SimpleSplashMenu(_esrbRatingImage, _esrbRatingTime, false), OnRatingsComplete);
			}
			else
			{
				OnRatingsComplete(null);
			}
		}

		MM.Get.InternalUpdate(PidTimer._time, PidTimer._deltaTime);
	}
}
