/*
 * Receives animation event callbacks from the butler's animation and turns them into butler
 * actions, camera shakes or queued script steps. Start creates three ScriptQueue instances (left,
 * right, center), and Update ticks all three every frame. This lets the center hatch sequence and
 * the two side spawns run in parallel without waiting on one another. Because SpawnEnemy is an
 * iterator, its body does not run when a callback calls it; it runs only when the wrapping
 * UpdateEvent enumerates it.
 */
using UnityEngine;
using System.Collections;

public class ButlerAnimationCallbackHandler : MonoBehaviour
{
	public Butler			_butler;
	public GameObject		_enemy;
	public DropItemsObject	_dropItem;

	private ScriptQueue _scriptL;
	private ScriptQueue _scriptR;
	private ScriptQueue _scriptC;

	public void Start()
	{
		_scriptL = new ScriptQueue();
		_scriptR = new ScriptQueue();
		_scriptC = new ScriptQueue();
	}

	public void Update()
	{
		_scriptL.Update();
		_scriptR.Update();
		_scriptC.Update();
	}
	
	public void Figure8CallbackOpen()
	{
		// Opens hatch 0, waits 0.2 seconds, then opens hatch 1. The wait delays only the center
		// queue.
		_scriptC.Enqueue(new UpdateEvent(_butler.OpenHatch(0)));
		_scriptC.Enqueue(new WaitSecondsEvent(0.2f));
		_scriptC.Enqueue(new UpdateEvent(_butler.OpenHatch(1)));
	}
	
	public void Figure8CallbackRight()
	{
		_scriptR.Enqueue(new UpdateEvent(SpawnEnemy(_butler._funnelbotSpawnPointR.position)));
	}
	
	public void Figure8CallbackLeft()
	{
		_scriptL.Enqueue(new UpdateEvent(SpawnEnemy(_butler._funnelbotSpawnPointL.position)));
	}
	
	public void PreAttackImpactCallback()
	{
		_butler.OnPreAttackImpact();
	}

	public void AttackImpactCallback()
	{
		_butler._director.CameraShake("AttackImpact");
		_butler._director.CameraShake("AttackImpactLong");
	}

	public void PreShootMissileCallback()
	{
		_butler.OnPreShootMissile();
	}

	public void ShootMissileCallback()
	{
		_butler.OnShootMissile();
	}

	public void ExplodeCallback()
	{
		_butler.OnExplosionDieCallback();
	}
	
	public void SweepCallback()
	{
		_butler.OnSweepStart();
	}

	// coroutine
	private IEnumerable SpawnEnemy(Vector3 position)
	{
		// Zeroing z puts the spawn on the gameplay plane before the closest player is looked up
		// from that point.
		position.z = 0.0f;

		PlayerBase pb = MM.Get._playerManager.GetClosestPlayer(position);
		float dir = 1;
		if(pb != null)
		{
			// dir is +1 when the nearest player is to the right, giving a 90 degree yaw, and
			// otherwise 270. With no player, dir stays 1 and the enemy faces right.
			dir = Mathf.Sign(pb._aabb._position.x - position.x);
		}

		GameObject go = (GameObject)Instantiate(_enemy, position, Quaternion.AngleAxis((dir>0.0f)?90:270, Vector3.up));
		go.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;

		ActivationControl ac = go.GetComponent<ActivationControl>();
		ac._deactivateGameObject = false;
		ac._deactivateMonoBehavior = false;
		ac._deactivateAnimation = false;

		SpawnOnDestroy sod =  go.GetComponent<SpawnOnDestroy>();
			sod._dropItem = _dropItem;

		go.transform.localScale = go.transform.localScale * 1.75f;

		_butler.OnSpawnEnemy(position);

		yield return new ContinueEvent();
	}
}
