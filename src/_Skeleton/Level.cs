// Skeleton of missing classes: replaced by the real classes of this group.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivationControl : MonoBehaviour
{
	public Vector2 _activationDistance;
	public bool _deactivateAnimation;
	public bool _deactivateGameObject;
	public bool _deactivateMonoBehavior;
	public bool _disableAutoActivate;
	public GameObject[] _linkedObjects;
	public ActivationControl.SpawnControl _spawnControl;
	public GameObject CurrentInstance;
	public void Initialize() { }
	public void Deactivate() { }
	public GameObject Spawn() { throw new System.NotImplementedException(); }
	public void AddLinks(GameObject[] objects) { }
	public void AddLinks<T>(IEnumerable<T> objects) { }
	public void AddRef() { }
	public void Release() { }
	public void CheckRange() { }
	public void SetActivationLocation(Vector2 location) { }
	public void SetMinDeactivationTime(float seconds) { }
	public static T ResolveReference<T>(T reference) { throw new System.NotImplementedException(); }
	public static GameObject ResolveReference(GameObject reference) { throw new System.NotImplementedException(); }
	public static T[] ResolveReferences<T>(T[] references) { throw new System.NotImplementedException(); }
	public static GameObject[] ResolveReferences(GameObject[] references) { throw new System.NotImplementedException(); }
	public enum SpawnControl { Default, BoyEnabled, GirlEnabled, CoopOnly, NormalOnly, CoopNormalOnly, HardOnly, CoopHardOnly }
}

public class LevelRoot : MonoBehaviour
{
	public LevelRoot.Area _area;
	public string GetName() { throw new System.NotImplementedException(); }
	public enum Area { None, Landing }
}

public class SaveObjectScript : MonoBehaviour
{
	public int _uniqueID;
	public string GetID() { throw new System.NotImplementedException(); }
}

public class LevelPartScript : MonoBehaviour
{
	public void Activate(bool _active) { }
}

public class PoolSpecification : MonoBehaviour
{
}

public class ThemeNodeScript : MonoBehaviour
{
	public ThemeNodeScript.TileType tileType;
	public enum TileType { SQUARE, TRIANGLE }
}

public class EnemyManager : TempManager
{
	public bool ActiveMusicBox;
	public float GetMusicMod;
	public float GetSoundMod;
	public void AddEnemy(EnemyBase e) { }
	public void RemoveEnemy(EnemyBase e) { }
	public List<EnemyBase> GetEnemies() { throw new System.NotImplementedException(); }
	public void RegisterMusicBox(MusicBox mb) { }
	public void DeregisterMusicBox() { }
	public void ResetMusicBoxes() { }
	public override void Initialize(string levelName) { }
	public override void OnDestroy() { }
	public override void InternalUpdate(float time, float deltaTime) { }
}
