/*
 * A vending machine that trades a player's stars for backpack items. Interact checks the star
 * count and backpack room, or in co-op the partner's room. It then queues the player to walk to
 * the stand, face the machine and start SpawnCoins. SpawnCoins deducts the cost, flies stars into
 * the coin slot, plays the machine animations and spawns a BackpackItemPickup. Abort and Update
 * share _interactingPlayer, _canAbort and _spawnedObject with that coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Dispenser : InteractableObject, ICollisionBehaviour {
	public int _cost = 50;
	public BackpackItem.Type _itemType = BackpackItem.Type.Bomb;
	public int _itemAmount = 3; //per pickup
	public float _itemTargetZ;

	public Texture[] _itemTextures;
	public GameObject _usedStar;
	Object _prefab;

	public TextMesh _textMesh;
	public MeshRenderer _signMesh;

	public AudioClip _idleSound; //pumping
	public AudioClip _processingSound; //coin pick up
	public AudioClip _saleSound; //ka-ching
	public AudioClip _itemFullSound; //buzzer
	public AudioClip _noStarsSound; //buzzer
	public AudioClip[] _itemSounds; //random rummage
	public float _overrideVolume = 0.8f;

	AudioObject _idleSoundObject;
	AudioObject _processingSoundObject;
	public bool _overrideIdleVolume = false;

	Animation _animation;

	PlayerBase _interactingPlayer;
	Vector3 _coinSlot;
	Vector3 _playerStand;
	GameObject _spawnedObject;

	private bool _canAbort = true;

	#region ICollisionBehaviour members
	public CollisionBehavior.Type _type {
		get { return CollisionBehavior.Type.dispenser; }
	}
	#endregion

	public Dispenser()
	: base() {
	}

	public Vector3 CoinSlot {
		get { return _coinSlot; }
	}

	public bool CanAbort {
		get { return _canAbort; }
	}

	public void Awake() {
		// Pushes the whole machine along z so its Graphics child sits at z 0.75 or further back.
		// For example, Graphics at z 0.5 moves it by 0.25.
		if (transform.Find("Graphics") != null) {
			Transform g = transform.Find("Graphics");
			if (g.position.z < 0.75f) {
				transform.Translate(new Vector3(0, 0, 0.75f - g.position.z));
			}
		}
	}

	public override void Start() {
		base.Start();
		_aabb._extents.x = 1f;
		_aabb._extents.y = 1.5f;
		_aabb._extents.z = 1f;
		if (_prefab == null) {
			_prefab = Resources.Load("_Prefabs/BackpackItemPickup");
		}

		//Sign setup
		_textMesh.text = _cost.ToString();
		// The sign texture is picked by the item type's enum value, so _itemTextures follows the
		// order of that enum.
		_signMesh.material.mainTexture = _itemTextures[(int)_itemType];

		_coinSlot = transform.Find("_CoinSlot").position;
		_playerStand = transform.Find("_PlayerStand").position;
		// The stand point is flattened to z 0 before it is used as the run target.
		_playerStand.z = 0;
		_animation = transform.Find("Graphics").animation;

		//Sound
		//Idle sound
		_idleSoundObject = MM.Get._audioManager.PlaySound(_idleSound, true, transform.position);
		if (_overrideIdleVolume) { _idleSoundObject.SetVolume(_overrideVolume); }

		//Collision
		Transform ct = transform.FindChild("_Collision");
		ct.GetComponent<CollisionBehavior>().RegisterListner(this, CollisionBehavior.Category.none);

		// A zero-cost machine sets _disabled and instead hands out items on its own in Update.
		if (_cost == 0) { _disabled = true; }
	}

	public override void Update() {
		base.Update();

		// While SpawnFreeItem waits, the playing dispenserend animation keeps a second coroutine
		// from starting. Once the pickup is destroyed, Unity's null comparison lets the next one
		// spawn.
		if (_cost != 0 || PidTimer._isPaused || _spawnedObject != null) { return; }
		if (!_animation.isPlaying) {
			StartCoroutine(SpawnFreeItem());
		}
	}

	public override void OnDestroy() {
		base.OnDestroy();
		AudioObject.Release(ref _idleSoundObject);
		AudioObject.Release(ref _processingSoundObject);
	}

	public override bool Interact(PlayerBase p) {
		// Interact returns true in every case; a player who is not on the ground gets no response.
		if (!p.IsOnGround()) { return true; }

		//Check for multiplayer and dispend back porting
		bool dispendBackport = false;
		if (MM.Get._gameManager.IsCoop()) {
			if (MM.Get._playerManager.GetPlayer(p._playerNum == 0 ? 1 : 0) == null) {
				dispendBackport = false;
			} else {
				PlayerBase p2 = MM.Get._playerManager.GetPlayer(p._playerNum == 0 ? 1 : 0);
				// In co-op the purchase also goes ahead with a full backpack if the other player
				// exists and has room for this item.
				dispendBackport = p2._backpack.GetByType(_itemType)._count < p2._backpack.GetByType(_itemType)._maxCount;
			}
		}

		if (p._backpack._starCount < _cost) {
			MM.Get._audioManager.PlaySound(_noStarsSound, false, transform.position);
		} else if (p._backpack.GetByType(_itemType)._count == p._backpack.GetByType(_itemType)._maxCount && !dispendBackport) {
			MM.Get._audioManager.PlaySound(_itemFullSound, false, transform.position);
		} else if (!_interactingPlayer) {
			// Only one player is served at a time: a request while _interactingPlayer is set does
			// nothing. dir is the side the machine lies on as seen from the stand.
			float dir = Mathf.Sign(transform.position.x - _playerStand.x);
			_interactingPlayer = p;
			if (!_interactingPlayer.CheckInteractableObject(this)) {
				_interactingPlayer.PushInteractableObject(this);
			}
			p._interactingObject = this;
			_interactingPlayer.CurrentDispenser = this;

			SetInUse(_interactingPlayer, true);

			// The queued steps run in order: run to the stand, pause 0.25 s, turn toward the
			// machine, pause again, then start paying.
			_interactingPlayer.ControlClearQueue();
			_interactingPlayer.ControlStart(null, false);
			_interactingPlayer.ControlRunTo(null, _playerStand);
			_interactingPlayer.ControlIdle(null, 0.25f);
			_interactingPlayer.ControlEnqueue(new ActionEvent(delegate {
				_interactingPlayer.TurnToDirection(dir);
			}));
			_interactingPlayer.ControlIdle(null, 0.25f);
			_interactingPlayer.ControlEnqueue(new ActionEvent(OnPlayerIsReadyToPay));

		}
		return true;
	}

	private void OnPlayerIsReadyToPay() {
		StartCoroutine(SpawnCoins());
	}

	private IEnumerator SpawnCoins() {
		float timer = 0.0f;
		float dispenserTimer = 0;
		int times = 0;
		float timeTo = 0.01f;

		_interactingPlayer.blendInAnimPlusRedirect("backpack_open", "backpack_loop", 0.5f, 0);
		_processingSoundObject = MM.Get._audioManager.PlaySound(_processingSound, false, transform.position);

		yield return new WaitForSeconds(_interactingPlayer._animation["backpack_open"].length * .6f);
		// Abort can stop the sale only during the first 60% of the backpack-opening animation.
		// After that point the stars are taken.
		_canAbort = false;

		_interactingPlayer._backpack._starCount -= _cost;

		Vector3 start = _interactingPlayer.Spine.position + _interactingPlayer.transform.forward * .25f + Vector3.up * .025f;
		Vector3 center = _interactingPlayer.Spine.position - _interactingPlayer.transform.forward * .1f;
		Vector3 mid = _interactingPlayer.Spine.position + Vector3.up * 2.5f + _interactingPlayer.transform.forward * .15f;
		// Spawns one flying star per four stars of cost, rounded down (a cost of 50 gives 12), at
		// random intervals of 0.05 to 0.1 s. The loop stops early if the player reference is
		// cleared.
		while (times < (int)(_cost * 0.25f) && _interactingPlayer) {

			timer += PidTimer._deltaTime;
			float oldDTimer = dispenserTimer;
			dispenserTimer += PidTimer._deltaTime;
			// Starts the looping machine animation exactly once, on the frame the elapsed time
			// first passes 0.5 s.
			if (dispenserTimer > 0.5f && oldDTimer <= 0.5f) {
				_animation["dispenser"].wrapMode = WrapMode.Loop;
				_animation.Play("dispenser");
			}

			if (timer > timeTo) {
				start = _interactingPlayer.Spine.position + _interactingPlayer.transform.forward * .25f + Vector3.up * .025f;

				GameObject newStar = (GameObject)Instantiate(_usedStar, start, Quaternion.identity);
				newStar.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
				Vector3 pos = mid + new Vector3(Random.Range(-.2f, .2f), Random.Range(-1, 1f), Random.Range(-.2f, .2f));
				newStar.GetComponent<UsedCollectable>().Init(center, start, pos, _coinSlot);
				times++;
				// Keeping the remainder of the timer carries any overshoot into the next interval.
				timer %= timeTo;
				timeTo = Random.Range(.05f, .1f);
			}
			yield return 0;
		}

		if (_interactingPlayer) {
			_interactingPlayer.CrossFadeAnim("backpack_close", 0.25f);
		}
		yield return new WaitForSeconds(0.5f);

		// Wrapping the looped time into one cycle and switching to Default wrap lets the current
		// cycle finish. The wait then covers the rest of that cycle plus 0.3 s.
		_animation["dispenser"].time %= _animation["dispenser"].length;
		_animation["dispenser"].wrapMode = WrapMode.Default;
		yield return new WaitForSeconds(_animation["dispenser"].length - _animation["dispenser"].time + .3f);

		AudioObject.Release(ref _processingSoundObject);
		MM.Get._audioManager.PlaySound(_saleSound, false, transform.position);
		MM.Get._audioManager.PlaySound(_itemSounds[Random.Range(0, _itemSounds.Length)], false, transform.position);
		_animation.Play("dispenserend");
		yield return new WaitForSeconds(_animation["dispenserend"].length * .4f);
		// The pickup appears at 40% of the end animation, at the coin slot. It is tilted 30
		// degrees about x, raised 0.5 along its own up axis and set to give the missing amount.
		_spawnedObject = (GameObject)Instantiate(_prefab, _coinSlot, Quaternion.identity);
		_spawnedObject.transform.eulerAngles = Vector3.up * transform.eulerAngles.y + Vector3.right * 30;
		_spawnedObject.transform.Translate(Vector3.up * .5f);
		BackpackItemPickup bip = _spawnedObject.GetComponent<BackpackItemPickup>();
		bip._itemType = _itemType;
		bip._giveMissingAmount = true;
		bip.DispendTo();

		if (_interactingPlayer) {
			yield return new WaitForSeconds(_interactingPlayer._animation["backpack_close"].length - _interactingPlayer._animation["backpack_close"].time - .2f);
		}

		if (_interactingPlayer) {
			_interactingPlayer.CrossFadeAnim("temp_idle", .2f);
		}
		// From here Abort may stop the coroutine again. The player gets control back and the
		// machine is freed.
		_canAbort = true;

		if (_interactingPlayer) {
			_interactingPlayer.ControlClearQueue();
			_interactingPlayer.ControlEnd(null);
			_interactingPlayer.CurrentDispenser = null;
			_interactingPlayer = null;
		}
		SetNotInUse();
	}

	private IEnumerator SpawnFreeItem() {
		MM.Get._audioManager.PlaySound(_itemSounds[Random.Range(0, _itemSounds.Length)], false, transform.position);
		_animation.Play("dispenserend");
		yield return new WaitForSeconds(_animation["dispenserend"].length * .4f);
		_spawnedObject = (GameObject)Instantiate(_prefab, _coinSlot, Quaternion.identity);
		_spawnedObject.transform.eulerAngles = Vector3.up * transform.eulerAngles.y + Vector3.right * 30;
		_spawnedObject.transform.Translate(Vector3.up * .5f);
		BackpackItemPickup bip = _spawnedObject.GetComponent<BackpackItemPickup>();
		bip._itemType = _itemType;
		bip._giveMissingAmount = true;
		bip.DispendTo();
	}

	public override void Abort(PlayerBase pb) {
		_interactingPlayer = null;
		// The player reference is always cleared. During payment, when CanAbort is false, the
		// coroutine keeps running and completes the sale without a player.
		if (!CanAbort) { return; }
		SetNotInUse();
		StopAllCoroutines();
	}

	public override InteractionType GetInteractionType() {
		return InteractionType.Use;
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {}
}
