/*
 * Runs the butler encounter from start to finish. If the ButlerDefeated flag is set, Start shows
 * the defeated butler at once; otherwise it spawns two or three china piles spread between the
 * china limits. Each broken pile is reported to OnChinaWasBroken. The first break before the fight
 * plays an intro dialog and then starts the butler, and breaks during the fight are passed to the
 * butler. SpawnChinaMaybe and RespawnChina refill the piles. BeginMusic either starts the fight
 * music or ends the demo through fade, upsell and leaving the game state. OnButlerDied switches to
 * the defeated butler and, after delays, sets the flag and checkpoint that the defeated branch of
 * Start reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ButlerEventDirector : MonoBehaviour, IInstanceReferencee
{
	public Butler						_butler;
	public ButlerDefeated				_butlerDefeated;

	public GameObject					_chinaPrefab;
	public Transform					_chinaLimitLeft;
	public Transform					_chinaLimitRight;
	
	public AudioClip _music;
	public AudioClip _musicLoop;
	
	public GameObject 					_appearingPlatform;

	public float						_pushSpeed;
	
	public Color						_dialogColor;
	
	public AudioClip		_audioPostFightAmbience;

	public DeathVolume[] _enemyDeathVolumes;

	private bool _wasDefeated;

	private List<BreakableChina>		_chinaList;
	private int 						_chinaCount;
	private bool 						_aChinaHasBeenDestroyed;
	private bool						_playingMusic;
	
	private bool						_demoEnded;

	private float _maybeTimestamp;

	public float _secondsAfterDiedTilCollide = 4.0f;

	#region IInstanceReferencee Members
	public void ResolveReferences()
	{
		_butler = ActivationControl.ResolveReference<Butler>(_butler);
		_butlerDefeated = ActivationControl.ResolveReference<ButlerDefeated>(_butlerDefeated);
		// Indexes 0 and 1 are read directly, so the array needs at least two entries.
		_enemyDeathVolumes[0] = ActivationControl.ResolveReference<DeathVolume>(_enemyDeathVolumes[0]);
		_enemyDeathVolumes[1] = ActivationControl.ResolveReference<DeathVolume>(_enemyDeathVolumes[1]);
		_appearingPlatform = ActivationControl.ResolveReference(_appearingPlatform);
	}
	#endregion

	private int GetDecentAmountOfPiles()
	{
		// The integer overload excludes the upper bound, so this returns 4, 5 or 6.
		return Random.Range(4, 7);
	}

	void Start()
	{
		if(MM.Get._gameState.GetFlag("ButlerDefeated"))
		{
			_butler.gameObject.SetActiveRecursively(false);
			_butlerDefeated.SetVisible(true);
			_butlerDefeated.Begin();
			
			Destroy(_appearingPlatform);
		}
		else
		{
			_chinaList = new List<BreakableChina>();
			_aChinaHasBeenDestroyed = false;
			_wasDefeated = false;
			
			_butlerDefeated.SetVisible(false);
			
			// The integer range gives 2 or 3, so chinaMax - 1 is never zero. With 3, the lerp t
			// values are 0, 0.5 and 1: piles sit 5 units in from each limit and in the middle,
			// then shift up to ±3 units and are clamped back inside the limits.
			int chinaMax = UnityEngine.Random.Range(2, 4);
			for(int i = 0; i != chinaMax; ++i)
			{
				Vector3 spawnPos = Vector3.zero;
				
				spawnPos.x = Mathf.Lerp(_chinaLimitLeft.position.x + 5, _chinaLimitRight.position.x - 5, i / (float)(chinaMax - 1));
				spawnPos.y = 1.0f;
				spawnPos.z = 0;
				
				spawnPos.x = spawnPos.x + Random.Range(-1.0f, 1.0f) * 3;
				spawnPos.x = Mathf.Clamp(spawnPos.x, _chinaLimitLeft.position.x, _chinaLimitRight.position.x);
				
				SpawnChinaAt(spawnPos, true);
			}
		}
	}

	public void Update()
	{
		if(PidTimer._isPaused)
		{
			return;
		}
		
		CameraBase cb = MM.Get._cameraManager.GetCurrentCamera();
		if(cb != null)
		{
			foreach(DeathVolume dv in _enemyDeathVolumes)
			{
				// Each death volume is enabled only while the camera is more than 40 units away
				// from it horizontally.
				dv.SetEnabled(Mathf.Abs(cb.transform.position.x - dv.transform.position.x) > 40);
			}
		}
	}

	private BreakableChina SpawnChinaAt(Vector3 position, bool putOnGround)
	{
		GameObject obj = (GameObject)Instantiate(_chinaPrefab, position, Quaternion.identity);
		obj.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		int childCount = obj.transform.childCount;
		// Picks one child variant. Raising the random value to 0.9 skews the pick toward higher
		// indices; for example, with 4 children, 0.5 becomes about 0.536, times 3 is 1.61, which
		// rounds to child 2. The child is detached first so that it survives when its container is
		// destroyed.
		Transform t = obj.transform.GetChild((int)Mathf.Round((childCount - 1) * Mathf.Pow(Random.Range(0.0f, 1.0f), 0.9f)));
			t.parent = null;
			t.gameObject.name = "China";
		Destroy(obj);
		t.gameObject.SetActiveRecursively(true);
		
		BreakableChina BC = t.gameObject.GetComponent<BreakableChina>();
		BC._listener = this.gameObject;
		BC._floorY = 1.0f;
		
		if(putOnGround)
		{
			BC.PutOnGround();
		}
		
		_chinaList.Add(BC);
		
		// _chinaCount follows the live piles alongside _chinaList and drives SpawnChinaMaybe and
		// RespawnChina.
		++_chinaCount;
		
		return BC;
	}

	public void OnChinaWasBroken(BreakableChina china)
	{
		// After the butler dies, broken china is neither forwarded nor removed from the list or
		// the count.
		if(_wasDefeated)
		{
			return;
		}
		
		// The intro dialog starts only on the first break before the fight. Breaks after that but
		// before Begin do nothing besides removal.
		if(!_aChinaHasBeenDestroyed && !_butler.HasBegun())
		{
			StartCoroutine(OnEnterDialog(china.GetPosition()));
			_aChinaHasBeenDestroyed = true;
		}
		else if(_butler.HasBegun())
		{
			_butler.OnMovableObjectBroke(china.GetPosition());
		}

		_chinaList.Remove(china);
		Destroy(china.gameObject);
		--_chinaCount;
	}

	private IEnumerator OnEnterDialog(Vector3 chinaPosition)
	{
		string[] texts =
		{
			"halls_butler_01"
		};
		
		DialogManager.DialogBox db = new DialogManager.DialogBox();
		db._padding = new Vector2(16, 8);
		db._characterLimit = 40;
		db._style = "dialog style";
		db._color = _dialogColor;

		foreach(string text in texts)
		{
			float 	maxWidth;
			int		lines;
			db._textOnScreen = DialogManager.GetText(Localize.Get(text, Localize.Type.Dialog), out maxWidth, out lines, db._style, db._characterLimit);
			db._currentWord = 0;
			
			MM.Get._audioManager.PlaySound(_butler._audioDialogHello[UnityEngine.Random.Range(0, _butler._audioDialogHello.Length)], false, 
				_butler.transform.FindChild("_SoundPoint").position);
			
			Vector2 textSize = DialogManager.GetSize(lines, maxWidth, db._style, db._padding);
			// The box is centered on x 640 using the widest text line, at y 80.
			Rect rect = new Rect(640 - maxWidth * 0.5f, 80, textSize.x, DialogManager.GetBoxHeight(1.0f, textSize.y));
			
			
			float timer = 0.0f;
			float messageTimer = 0.0f;
			float alpha = 0.0f;
			float lerp = 0.0f;
			// Alpha reaches full in about a sixth of a second and lerp in about a third. After
			// that one word appears every 0.125 seconds, and the box then holds for one more
			// second of messageTimer before the loop ends.
			while(db._currentWord < db._textOnScreen.Length || timer < 0.125f || messageTimer < 1)
			{
				alpha = Mathf.Min(alpha + PidTimer._deltaTime * 6, 1.0f);
				lerp = Mathf.Min(lerp + PidTimer._deltaTime * 3, 1.0f);
				if(lerp >= 1.0f)
				{
					timer += PidTimer._deltaTime;
					if(timer > 0.125f)
					{
						if(db._currentWord < db._textOnScreen.Length)	
						{
							++db._currentWord;
							// Keeping the remainder stops the word pacing from drifting; for
							// example, a timer of 0.14 becomes 0.015.
							timer = timer % 0.125f;
						}
						else
						{
							messageTimer += PidTimer._deltaTime;
						}
					}
				}
				
				db._rect = rect;
				db._shadowAlpha = alpha;
				db._lastWordSize = Mathf.Clamp01(timer / 0.125f);
				MM.Get._dialogManager.AddBox(db);
				
				yield return 0;
			}
		}

		// The butler starts only after the dialog finishes, using the position where the china
		// broke.
		_butler.Begin(chinaPosition);
	}

	public void BeginMusic()
	{
		// If the music is missing or already playing, or the user is on a trial, this ends the
		// demo instead of starting music.
		if(_music != null && _playingMusic == false && !MM.Get._userManager.IsTrial())
		{
			MM.Get._audioManager.PlayMusic(_music, _musicLoop, 0, true);
			_playingMusic = true;
		}
		else
		{
			EndDemo();
		}
	}

	private void EndDemo()
	{
		// The demo ends only once, and never while no player is alive, in which case a later call
		// can try again.
		if(_demoEnded)
		{
			return;
		}
		
		if(!MM.Get._playerManager.IsAlive())
		{
			return;
		}
		
		_demoEnded = true;
		
		// Every player is stopped, loses input and stops taking damage before the fade starts.
		foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
		{
			p._speed = Vector3.zero;
			p.GetInput().SetAllInputDisabled(true);
			p.SetCanTakeDamage(false);
		}

		// The upsell menu shows unless it is hidden; LeaveGameStateDone loads the main menu only
		// in the hidden case.
		if(EditorInterface.Get._hideUpsell == false)
		{
			MM.Get._menuManager.PushMenu(new UpsellMenu());
		}
		MM.Get._fade.StartFade(Fade.FadeState.FadeOut, 1.5f, FadeDone);
	}
	
	private static void FadeDone(Fade f)
	{
		MM.Get.LeaveGameState(LeaveGameStateDone);
	}
	
	private static void LeaveGameStateDone()
	{
		if(EditorInterface.Get._hideUpsell)
		{
			MM.Get._levelManager.LoadLevel("Level_0_0_0_MainMenu");
		}
	}

	#region Event Callbacks
	public void OnButlerDied()
	{
		_wasDefeated = true;
		
		_butlerDefeated.Begin();
		
		Destroy(_appearingPlatform);
		
		CameraShake("Died");
		
		MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music);
		MM.Get._audioManager.PlayAndTurnOff(_audioPostFightAmbience, 0);
		
		Vector3 butlerPos = _butler.transform.position;
		// Players are pushed left only when the butler stands right of x 5, each at _pushSpeed
		// plus or minus up to 3.
		if(butlerPos.x > 5)
		{
			foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
			{
				player.Push(Vector3.left * (_pushSpeed + Random.Range(-1.0f, 1.0f) * 3));
			}
		}
		
		StartCoroutine(OnButlerDiedCameraShake());
	}
	
	private IEnumerator OnButlerDiedCameraShake()
	{
		// The second shake comes after _secondsAfterDiedTilCollide. After another 1.5 seconds, the
		// trophy, the flag and the checkpoint are saved.
		yield return new WaitForSeconds(_secondsAfterDiedTilCollide);
		
		CameraShake("DiedCollide");
		
		yield return new WaitForSeconds(1.5f);

		MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.BOTHERSOME_GUEST);
		
		MM.Get._gameState.SetFlag("ButlerDefeated", true);
		MM.Get._gameState.SetCheckPoint(Vector3.up * 2, 1.0f);
	}
	
	public void SpawnChinaMaybe()
	{
		// Refills happen at most once every 3 seconds, and only when no piles are left.
		if(PidTimer._time - _maybeTimestamp > 3 && _chinaCount <= 0)
		{
			StartCoroutine(RespawnChina(0));
			_maybeTimestamp = PidTimer._time;
		}
	}
	
	public IEnumerator RespawnChina(float wait)
	{
		yield return new WaitForSeconds(wait);
		
		// Tops the piles up to 4 to 6; if the difference is zero or negative, nothing spawns.
		int deltaValue = GetDecentAmountOfPiles() - _chinaCount;
		
		for(int i = 0; i < deltaValue; ++i)
		{
			float positionX = -999.0f;
			bool isFree = true;
			// Tries up to 10 random x positions. A position is rejected if it lies within 3.5
			// units of a pile or within 3 units of any player or enemy.
			for(int j = 0; j < 10; ++j)
			{
				positionX = Mathf.Lerp(_chinaLimitLeft.position.x, _chinaLimitRight.position.x, Random.Range(0.0f, 1.0f));
				
				isFree = true;
				foreach(BreakableChina bc in _chinaList)
				{
					if(Mathf.Abs(bc.transform.position.x - positionX) < 3.5f)
					{
						isFree = false;
						break;
					}
				}
				
				if(isFree)
				{
					foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
					{
						if(Mathf.Abs(p._aabb._position.x - positionX) < 3.0f)
						{
							isFree = false;
							break;
						}
					}
				}
				
				if(isFree)
				{
					foreach(EnemyBase e in MM.Get._enemyManager.GetEnemies())
					{
						if(Mathf.Abs(e._aabb._position.x - positionX) < 3.0f)
						{
							isFree = false;
							break;
						}
					}
				}
				
				if(isFree)
				{
					break;
				}
			}
			
			// A pile with no free spot is skipped, unless no piles exist, in which case it spawns
			// at the last position tried. _chinaCount rises with each spawn inside this loop.
			if(!isFree && _chinaCount > 0) 
			{
				continue;
			}
			
			Vector3 position = Vector3.zero;
			position.x = positionX;
			position.y = 1.333f;
			position.z = 0.0f;
			
			BreakableChina china = SpawnChinaAt(position, false);
			china.Respawn();

			// New piles appear 0.2 seconds apart.
			yield return new WaitForSeconds(0.2f);
		}
	}
	#endregion

	public void CameraShake(string name)
	{
		// Shakes are child objects named "_Shake" plus the given name, for example "_ShakeDied".
		transform.FindChild("_Shake" + name).GetComponent<CameraModifier>().Trigger();
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "generic.png");
	}
}
