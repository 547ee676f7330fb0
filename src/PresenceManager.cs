/*
 * Records when each of two users last used their controller and classifies each user every frame
 * as in a menu, idle, playing alone or in coop, or none, passing the result to SetPresence. Users
 * who are not ready count as idle.
 */
using UnityEngine;

public class PresenceManager : StaticManager
{
	public enum Presence
	{
		PLAYING,
		PLAYING_COOP,
		MENU,
		IDLE,
		NONE
	}
	
	private const float IdleTime = 60.0f;
	/// <summary>
	/// Last input time per user, taken from Time.realtimeSinceStartup so a changed time scale does
	/// not stretch or freeze the 60-second idle window.
	/// </summary>
	private float[] _lastAction = new float[2];

	public override void Initialize()
	{
		Reset();
	}
	
	public override void InternalUpdate(float time, float deltaTime)
	{
		for (int userIdx = 0; userIdx < 2; ++userIdx)
		{
			Controller c = MM.Get._userManager.GetUserController(userIdx);
			if (c != null)
			{
				// Any held button, or any axis beyond 0.1 in either direction, counts as activity.
				foreach (InputLayout.Button b in System.Enum.GetValues(typeof(InputLayout.Button)))
				{
					if (c.GetButton(b))
					{
						_lastAction[userIdx] = Time.realtimeSinceStartup;
						break;
					}
				}
				
				foreach (InputLayout.Axis a in System.Enum.GetValues(typeof(InputLayout.Axis)))
				{
					if (Mathf.Abs(c.GetAxis(a)) > 0.1f)
					{
						_lastAction[userIdx] = Time.realtimeSinceStartup;
						break;
					}
				}
			}
			
			
			// The order sets priority: an open menu outranks idleness, and 60 s without input
			// outranks playing.
			if (MM.Get._userManager.IsUserReady(userIdx))
			{
				if (MM.Get._menuManager.IsMenuOpen())
				{
					SetPresence(userIdx, Presence.MENU);
				}
				else if (Time.realtimeSinceStartup - _lastAction[userIdx] > IdleTime)
				{
					SetPresence(userIdx, Presence.IDLE);
				}
				else if (MM.Get.InGameState() && MM.Get.InLevel())
				{
					SetPresence(userIdx, (MM.Get._gameManager.CurrentPlayMode == GameManager.PlayMode.BOY_AND_GIRL) ? Presence.PLAYING_COOP : Presence.PLAYING);
				}
				else
				{
					SetPresence(userIdx, Presence.NONE);
				}
			}
			else
			{
				SetPresence(userIdx, Presence.IDLE);
			}
		}
	}
	
	public override void Reset()
	{
	}

	private Presence GetPresence(int player)
	{
		return Presence.NONE;
	}
	
	private bool SetPresence(int player, Presence p)
	{
		return false;
	}
	
	public void UpdatePresence(int player)
	{
		
	}
	
	public override void OnDestroy()
	{
		
	}
}
