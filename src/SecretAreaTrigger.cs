/*
 * Counts a secret area as found the first time a player stands inside it, adds to a statistic and
 * unlocks trophies at set counts. Awake sizes the ActivationControl range from the BoxCollider.
 * Start removes the object if its save flag ("SECRET_AREA_" plus the SaveObjectScript unique ID)
 * is already set; otherwise it copies the collider's bounds and destroys the collider. Update then
 * tests player positions against the stored box instead of relying on physics.
 */
using UnityEngine;

public class SecretAreaTrigger : MonoBehaviour
{
	private SaveObjectScript _sos;
	
	private Vector3 _min;
	private Vector3 _max;
	public GameManager.Statistic _statistic = GameManager.Statistic.SECRET_ROOMS;
	
	void Awake()
	{
		BoxCollider bc = GetComponent<BoxCollider>();
		ActivationControl ac = GetComponent<ActivationControl>();
		
		if(bc != null && ac != null)
		{
			ac._activationDistance.x = Mathf.Abs(bc.bounds.extents.x);
			ac._activationDistance.y = Mathf.Abs(bc.bounds.extents.y);
		}
	}
	void Start ()
    {
		_sos = GetComponent<SaveObjectScript>();
		
		// The area was already found in the saved state, so it is removed without being counted
		// again.
		if( MM.Get._gameState.GetFlag("SECRET_AREA_"+_sos._uniqueID))
		{	
			Destroy(gameObject);
			return;
		}
		
		BoxCollider bc = GetComponent<BoxCollider>();
		
		if(bc != null)
		{
			_min = bc.bounds.min;
			_max = bc.bounds.max;
			
			Destroy(bc);
		}
	}

	void Update ()
    {
		foreach(PlayerBase p in MM.Get._playerManager.GetPlayers())
		{
			// The comparisons are strict, so a player standing exactly on a face of the box counts
			// as outside.
			if(	p._position.x > _min.x && p._position.y > _min.y && p._position.z > _min.z &&
				p._position.x < _max.x && p._position.y < _max.y && p._position.z < _max.z)
			{
				Trigger();
				// Trigger destroys the object, so the loop stops after the first player found
				// inside.
				return;
			}
		}
    }
	
	private void Trigger()
	{
		MM.Get._gameState.SetFlag("SECRET_AREA_"+_sos._uniqueID, true);
		MM.Get._gameManager.AddStatistic(_statistic, 1);
		
		if(_statistic == GameManager.Statistic.SECRET_CONSTELLATIONS)
		{
			// The statistic was incremented just above, so this count includes the current find;
			// the 17th constellation passes both the 1 and the 17 check.
			int stars = Mathf.RoundToInt( MM.Get._gameManager.GetStatistic(GameManager.Statistic.SECRET_CONSTELLATIONS));
			
			if(stars >= 1)
			{
				MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.YOUNG_CARTOGRAPHER);
			}
			
			if(stars >= 17)
			{
				MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.MASTER_CARTOGRAPHER);
			}
		}
		else if(_statistic == GameManager.Statistic.SECRET_ROOMS)
		{
			int rooms = Mathf.RoundToInt( MM.Get._gameManager.GetStatistic(GameManager.Statistic.SECRET_ROOMS));
			
			if(rooms >= 10)
			{
				MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.JUNIOR_EXPLORER);
			}
			
			if(rooms >= 30)
			{
				MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.SENIOR_EXPLORER);
			}
		
			if(rooms >= 60)
			{
				MM.Get._trophyManager.UnlockTrophy(TrophyManager.TrophyId.MASTER_EXPLORER);
			}
		}
		
		
		Destroy(gameObject);
	}
}
