/*
 * In BOY_AND_GIRL mode, drops the game to BOY until Spawn runs, or hides the waiting actor if the
 * join flag is already set. Spawn shrinks the actor to nothing, restores co-op, revives players,
 * teleports player 1 here with z set to 0, and records the flag. OnDestroy switches co-op back on
 * if it was lowered and never restored.
 */
using UnityEngine;
using System.Collections;

public class SpawnPlayer2Script : MonoBehaviour, IInstanceReferencee {
	public GameObject	_actor;
	
	private const string FLAG 				= "joinedAudrey";
	private PlayerBase 	 _girl;
	private bool		 _joinedAudrey;
	/// <summary>
	/// True only when the scene started in BOY_AND_GIRL, so OnDestroy leaves other modes alone.
	/// </summary>
	private bool		 _coop;
	
	private void Start() {
		if (MM.Get._gameManager.CurrentPlayMode != GameManager.PlayMode.BOY_AND_GIRL) {
			return;
		} else {
			_coop = true;
		}
		
		_joinedAudrey = MM.Get._gameState.GetFlag( FLAG );
		if (_joinedAudrey) {
			_actor.gameObject.SetActiveRecursively( false );
		} else {
			MM.Get._gameManager.CurrentPlayMode = GameManager.PlayMode.BOY;
		}
	}
	
	private void OnDestroy() {
		// Attention: There is a stupid script execution order call here. This OnDestroy needs to be called _BEFORE_ the PlayerManager stuff
		// because the Player Manager can detect if this actor is destroyed.
		if (_coop && MM.Get._gameManager.CurrentPlayMode != GameManager.PlayMode.BOY_AND_GIRL) {
			MM.Get._gameManager.CurrentPlayMode = GameManager.PlayMode.BOY_AND_GIRL;
		}
	}
	
	public void Spawn() {
		StartCoroutine( SpawnInternal() );
	}
	
	private IEnumerator SpawnInternal() {
		yield return new WaitForSeconds( 0.5f );	
		
		Vector3 startScale = _actor.transform.localScale;
		float time = 1.0f;
		while (time >= 0.0f) {
			// The eased factor scales only the width. Time drops five times faster than real time,
			// so the shrink lasts about 0.2 s.
			float t = Mathf.SmoothStep( 0.0f, 1.0f, time );
			time -= PidTimer._deltaTime * 5.0f;
			
			Vector3 scale = startScale;
			scale.x *= t;
			
			_actor.transform.localScale = scale;
			yield return null;
		}

		_actor.gameObject.SetActiveRecursively( false );
		yield return new WaitForSeconds( 0.5f );	
		
		// The mode is switched before ReviveAllPlayers and GetPlayer(1), so that player 1 exists
		// to teleport.
		MM.Get._gameManager.CurrentPlayMode = GameManager.PlayMode.BOY_AND_GIRL;
		MM.Get._playerManager.ReviveAllPlayers();
		 _girl = MM.Get._playerManager.GetPlayer(1);
		Vector3 pp = transform.position;
		pp.z = 0.0f;
		_girl.Teleport( pp, 1.0f );
		_girl._fold.ForceFoldOut();
		MM.Get._gameState.SetFlag( FLAG, true );
	}

	public void ResolveReferences()
	{
		_actor = ActivationControl.ResolveReference(_actor);
	}
}
