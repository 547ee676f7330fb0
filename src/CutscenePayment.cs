using UnityEngine;
using System.Collections;

/// <summary>
/// Animates the player with the use of an item to pay for something
/// </summary>
public class CutscenePayment : PidBehaviour
{
	/// <summary>
	/// The number of stars to use
	/// </summary>
	public int _cost = 5;
	/// <summary>
	/// Prefab for the animated star coming out of the PlayerBase's backpack
	/// </summary>
	public GameObject _usedStar;
	/// <summary>
	/// Sound for the backpack animation
	/// </summary>
	public AudioClip _backpackSound;

	/// <summary>
	/// When the payment icon is activated, trigger the transaction automatically
	/// </summary>
	/// <param name="ea"></param>
	public void OnActivateEvent(EventAction ea)
	{
		// Only Activate events pay; ea.parent must carry a PlayerBase.
		if (ea.eventType == EventAction.EventActionType.Activate)
		{
			Pay(_cost, ea.parent.GetComponent<PlayerBase>());
		}
	}

	/// <summary>
	/// Trigger the payment
	/// </summary>
	/// <param name="cost"></param>
	/// <param name="player"></param>
	public void Pay(int cost, PlayerBase player)
	{
		StartCoroutine(Payment(cost, player));
	}

	/// <summary>
	/// Animation sequence and payment for the star the player gives to some entourage
	/// </summary>
	/// <param name="i"></param>
	/// <param name="interactingPlayer"></param>
	/// <returns></returns>
	private IEnumerator Payment(int i, PlayerBase interactingPlayer)
	{
		Actor actor = interactingPlayer.GetComponent<Actor>();

		// wait for all dialog to finish
		while (actor._controller.DialogActive)
		{
			yield return 0;
		}

		// Take the player out of control
		interactingPlayer.ControlClearQueue();
		interactingPlayer.ControlStart(null);

		// inital values need to be outside of the loop because we're doing a frame count in the while loop
		float timer = 0;
		int times = 0;
		float timeTo = 0.01f;

		// Play open animation
		interactingPlayer.blendInAnimPlusRedirect("backpack_open", "backpack_loop", 0.1f, 0.1f);

		// Set up audio
		MM.Get._audioManager.PlaySound(_backpackSound, false, interactingPlayer._aabb._position);

		// wait for animation to play
		bool didQuit = false;
		// Stops at 80% of the open clip; if script control is lost first, the clip stops and the
		// stars are still taken.
		while (interactingPlayer._animation["backpack_open"].time < interactingPlayer._animation["backpack_open"].length * 0.8f && !didQuit)
		{
			if (!interactingPlayer.IsControlledByScript())
			{
				interactingPlayer._animation.Stop("backpack_open");
				didQuit = true;
			}

			yield return 0;
		}

		// Take the stars
		interactingPlayer._backpack._starCount -= i;

		// Determine spawn points
		Vector3 start = interactingPlayer.Spine.position + interactingPlayer.transform.forward * 0.25f + Vector3.up * 0.025f;
		Vector3 center = interactingPlayer.Spine.position - interactingPlayer.transform.forward * 0.1f;
		Vector3 mid = interactingPlayer.Spine.position + Vector3.up * 2.5f + interactingPlayer.transform.forward * 0.15f;

		// Spawn i number of star 
		while (times < i)
		{
			timer += PidTimer._deltaTime;

			// One star per interval: first after 0.01s, then every 0.05 to 0.1s; e.g. cost 5 takes
			// roughly 0.2 to 0.4 seconds.
			if (timer > timeTo)
			{
				start = interactingPlayer.Spine.position + interactingPlayer.transform.forward * 0.25f + Vector3.up * 0.025f;
				GameObject newStar = Instantiate(_usedStar, start, Quaternion.identity) as GameObject;
				newStar.transform.parent = MM.Get._levelManager.GetLevelRoot().transform;
				Vector3 pos = mid + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-1f, 1f), Random.Range(-0.2f, 0.2f));
				newStar.GetComponent<UsedCollectable>().Init(center, start, pos, transform.position);
				times++;
				// Keeps the overshoot, so a long frame does not lose time, though at most one star
				// spawns per frame.
				timer %= timeTo;
				timeTo = Random.Range(0.05f, 0.1f);
			}

			yield return 0;
		}

		// Inform any listening objects that the payment has been made
		SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Activate));

		// Only return control to player if the backpack animation wasn't cut short
		if (!didQuit)
		{
			interactingPlayer.PlayAnim("backpack_close");
			yield return new WaitForSeconds(interactingPlayer._animation["backpack_close"].length);
			interactingPlayer.PlayAnim("temp_idle");
			interactingPlayer.ControlClearQueue();
			interactingPlayer.ControlEnd(null);
		}
	}
}
