/*
 * A souvenir pickup that bobs in place and adds its souvenir type to every backpack when the
 * player touches it. It records its SaveObjectScript ID so it is removed on later loads, then
 * plays a grow-and-shrink animation towards the player. With _textBox set, a localized popup then
 * slides up from the bottom of the screen, holds and slides out.
 */
using UnityEngine;
using System.Collections;

public class SouvenirPickup : MonoBehaviour, ICollisionBehaviour {
	public static int POPUP_CHAR_LIMIT = 40;
	public static Vector2 LARGE_PADDING = new Vector2(48, 16);
	public static int DIALOG_CHAR_LIMIT = 40;
	public static Vector2 SMALL_PADDING = new Vector2(16, 8);
	public static float ADD_TIME = 0.125f;
	
	public BackpackSouvenir.Type _souvenirType;
	public bool _float;
	public AudioClip _pickupSound;
	public bool _textBox = true;
	private Vector3 _pos;
	private Vector3 _floatOffset = new Vector3(0.0f, 0.0f, 0.0f);
	protected bool _collected = false;
	private float _startTime = 0.0f;

	CollisionBehavior.Type ICollisionBehaviour._type { 
		get { return CollisionBehavior.Type.noType; } 
	}
	void ICollisionBehaviour.OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
		if(_collected) {
			return;
		}
		if(icb._type == CollisionBehavior.Type.player && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.pickup)) {
			for(int i = 0; i < MM.Get._gameState._backPacks.Length; ++i) {
				MM.Get._gameState.AcquireSouvenir(i, _souvenirType);
			}
			
			// GetComponent is used unchecked here and in Start, so the object needs a
			// SaveObjectScript.
			MM.Get._gameState.SetFlag(GetComponent<SaveObjectScript>().GetID(), true);
			MM.Get._audioManager.PlaySound(_pickupSound, false, transform.position);
			_collected = true;
			StartCoroutine(PickUpAnimation(icb as PlayerBase));
		}
	}

	public virtual void Start () {
		// Destroy takes effect at the end of the frame, so the rest of Start, and any subclass
		// Start after it, still runs.
		if(MM.Get._gameState.GetFlag(GetComponent<SaveObjectScript>().GetID()) == true) {
			Destroy(gameObject);
		}
		_pos = transform.position;
		_startTime = Random.Range(0.0f, 0.3f);
		transform.Find("_Collision").GetComponent<CollisionBehavior>().RegisterListner(this);
	}
	
	public virtual void LateUpdate() {
		if(_collected) {
			return;
		}
		
		if(_float) {
			_startTime += PidTimer._deltaTime;
			// Shares QuestItemPickup's BUFFER, giving the same 0.1 unit bob.
			_floatOffset.y = Mathf.Sin(_startTime * 3.0f) * QuestItemPickup.BUFFER;
		}
		transform.position = _pos + _floatOffset;
	}
	
	IEnumerator PickUpAnimation(PlayerBase player) {
		float timer = 0.0f;
		while(timer < 1) {
			timer = Mathf.Min(timer + (PidTimer._deltaTime * 12.0f), 1);
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 2, timer);
			yield return 0;
		}
		while(timer > 0) {
			timer = Mathf.Max(timer - (PidTimer._deltaTime * 16.0f), 0);
			transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 2, timer);
			transform.position = Vector3.Lerp(player._aabb._position, _pos + _floatOffset, timer);
			yield return 0;
		}
		
		//Instantiate the popup souvenir
		if (_textBox) {
			StartCoroutine (Popup ());
		}
	}
	
	IEnumerator Popup () {
		string popupString = Localize.Get ("tutorial_31", Localize.Type.Tutorial);
		DialogManager.DialogBox dBox = DialogManager.GetTextBox(popupString, "large tutorial style", POPUP_CHAR_LIMIT, SMALL_PADDING, false);
		dBox._overflow = true;
		// The box is centred on x 640, and its bottom edge is placed at y 720.
		Rect rect = new Rect(640, 0, dBox._rect.width, dBox._rect.height);
		rect.x -= rect.width * 0.5f;
		rect.y = 720 - rect.height;
		dBox._rect = rect;
		dBox._color.a = 0.15f;
		
		// The popup waits until no tutorial dialog is showing.
		while(MM.Get._dialogManager.DisplayingTutorial) {
			yield return 0;
		}
		
		float lerp = 0.0f;

		//Add to screen:
		while (lerp < 5.0f) {
			// lerp rises at one per second, but positions use its value clamped to 0 to 1. So the
			// slide-in takes one second and the box then holds for about four more.
			lerp = Mathf.Min(6.0f, lerp + PidTimer._deltaTime * (1.0f));
			// The target sits 50 above the 720 bottom. The start is 82 below that box's own
			// bottom, which is y 752.
			rect.y = 720 - rect.height - 50;
			rect.y = Sinerp(rect.y + rect.height + 82, rect.y, Mathf.Clamp01(lerp));
			dBox._rect = rect;
			// The box is handed to the dialog manager on every frame of both loops.
			MM.Get._dialogManager.AddBox(dBox);
			yield return 0;
		}
		
		// Counting back from five, the box stays put until lerp drops under one and then slides
		// out over the last second.
		while (lerp > 0.0f) {
			lerp = Mathf.Max(0.0f, lerp - PidTimer._deltaTime * (1.0f));
			rect.y = 720 - rect.height - 50;
			rect.y = Sinerp(rect.y + rect.height + 82, rect.y, Mathf.Clamp01(lerp));
			dBox._rect = rect;
			MM.Get._dialogManager.AddBox(dBox);
			yield return 0;
		}
		
		// This is the only place a souvenir with a popup is destroyed.
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Eases with a quarter sine: value 0.5 lands about 71 percent of the way from start to end.
	/// </summary>
	public float Sinerp (float start, float end, float value) {
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
}
