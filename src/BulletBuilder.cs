/*
 * Loads the bullet prefabs for a level and spawns pooled bullets by type. Create flattens its
 * inputs, picks the prefab, parents the instance under the level root and initializes it, while
 * Release returns an instance to the pool. Initialize must run before Create, or the prefab fields
 * are still null.
 */
using System;
using UnityEngine;

public class BulletBuilder : TempManager {
	public enum BulletType {
		NORMAL = 0,
		HOMING = 1,
		HOMING_WEAK = 2,
		HOMING_QUICKTURN = 3,
		FLOATING = 4,
		NORMAL_BIG = 5,
		HOMING_BIG = 6,
	}
	
	private GameObject _prefabNormal;
	private GameObject _prefabNormalBig;
	
	private GameObject _prefabHoming;
	private GameObject _prefabHomingBig;
	private GameObject _prefabHomingWeak;
	private GameObject _prefabHomingQuickturn;
	private GameObject _prefabFloating;
	
	public static BulletBuilder Get {
		get {
			return (BulletBuilder)MM.Get.GetManager(typeof(BulletBuilder));
		}
	}

	public override void Initialize(string levelName) {
		_prefabNormal = Resources.Load("_Prefabs/_Bullets/BulletNormal") as GameObject;
		_prefabNormalBig = Resources.Load("_Prefabs/_Bullets/BulletNormalBig") as GameObject;
		
		// On Challenge difficulty the plain homing type loads the prefab with a Challenge suffix;
		// every other difficulty gets the plain one.
		_prefabHoming = Resources.Load("_Prefabs/_Bullets/BulletHoming" + (MM.Get._gameManager.CurrentDifficulty == GameManager.Difficulty.Challenge ? "Challenge" : string.Empty)) as GameObject;
		_prefabHomingBig = Resources.Load("_Prefabs/_Bullets/BulletHomingBig") as GameObject;
		_prefabHomingWeak = Resources.Load("_Prefabs/_Bullets/BulletHomingWeak") as GameObject;
		_prefabHomingQuickturn = Resources.Load("_Prefabs/_Bullets/BulletHomingQuickturn") as GameObject;
		
		_prefabFloating = Resources.Load("_Prefabs/_Bullets/BulletFloating") as GameObject;
	}
	
	public override void InternalUpdate(float time, float deltaTime) {
	}

	public override void OnDestroy() {
	}
	
	// Convenience create.
	public BulletBase Create(BulletType type, Vector3 position, Vector3 direction) {
		return Create(type, position, direction, true, true);
	}
	
	/// <summary>
	/// By default the z position is set to 0 and the direction is flattened to the XY plane before
	/// normalizing, so a direction along z alone normalizes to zero.
	/// </summary>
	public BulletBase Create(BulletType type, Vector3 position, Vector3 direction, bool forceZeroPosition, bool forceXYDirection) {
		if (forceZeroPosition) {
			position.z = 0.0f;
		}
		if (forceXYDirection) {
			direction.z = 0.0f;
		}
		
		direction.Normalize();
		
		GameObject prefab = null;
		
		if(type == BulletType.NORMAL) {
			prefab = _prefabNormal;
		}
		if (type == BulletType.NORMAL_BIG) {
			prefab = _prefabNormalBig;
		}
		
		if(type == BulletType.HOMING) {
			prefab = _prefabHoming;
		}
		if(type == BulletType.HOMING_BIG) {
			prefab = _prefabHomingBig;
		}
		if(type == BulletType.HOMING_WEAK) {
			prefab = _prefabHomingWeak;
		}
		if(type == BulletType.HOMING_QUICKTURN) {
			prefab = _prefabHomingQuickturn;
		}
		
		if(type == BulletType.FLOATING) {
			prefab = _prefabFloating;
		}
		
		GameObject obj = MM.Get._prefabPoolManager.GetInstance(prefab, position, Quaternion.identity);
		obj.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
		
		BulletBase b = obj.GetComponent<BulletBase>();
		b.Initialize(direction);
		
		return b;
	}
	
	/// <summary>
	/// Passes the bullet's own _prefab to the pool as the prefab it belongs to.
	/// </summary>
	public void Release(BulletBase bullet) {
		MM.Get._prefabPoolManager.ReturnInstance(bullet.gameObject, bullet._prefab);
	}
}
