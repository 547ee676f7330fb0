/*
 * Records the PidTimer time on its first Update, then about four seconds later unlocks the
 * LITTLE_GUEST trophy and destroys its own object.
 */
using UnityEngine;


public class EntourageHQTrigger : MonoBehaviour
{
	private const float UnlockOffset = 4f;

	private  float _start = float.NaN;

	private void Update()
	{
		if (float.IsNaN(_start))
		{
			_start = PidTimer._time;
		}
		if (PidTimer._time > UnlockOffset + _start)
		{
			MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.LITTLE_GUEST);
			Destroy(gameObject);
		}
	}
}
