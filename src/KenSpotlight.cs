using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The spotlight of Ken's stage: once SetToFollow is called, it turns to keep the players in its
/// light.
/// </summary>
public class KenSpotlight : MonoBehaviour
{
	public float _turnSpeed = 3.0f;

	private bool _follow;

	public void SetToFollow()
	{
		_follow = true;
	}

	void Update()
	{
		if (PidTimer._isPaused || !_follow)
		{
			return;
		}

		// Aims at the middle of the players.
		List<PlayerBase> players = MM.Get._playerManager.GetPlayers();
		Vector3 center = Vector3.zero;
		foreach (PlayerBase pb in players)
		{
			center += pb._position;
		}
		center /= players.Count;

		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(center - transform.position), PidTimer._deltaTime * _turnSpeed);
	}
}
