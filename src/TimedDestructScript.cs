/*
 * Removes its object _timeToLive seconds after its first Update, either destroying it or returning
 * it to the prefab pool when SetPrefab supplied a prefab. Reset clears the start time and resets
 * every other IPrefabPoolObject on the object and its children, so calling Reset restarts the
 * countdown for a reused instance.
 */
using UnityEngine;

public class TimedDestructScript:MonoBehaviour , IPrefabPoolObject
{
	public float _timeToLive;
    private float _startTime = float.NaN;
    GameObject _prefab;

    void Start()
    {
		Reset();
    }

    void Update()
    {
		// NaN marks a countdown that has not started, so the clock starts on the first Update
		// after Start or Reset.
		if(float.IsNaN(_startTime))
		{
			_startTime = Time.time;
		}

        if (Time.time > _startTime + _timeToLive)
        {
            if (_prefab == null)
            {
                Destroy(gameObject);
            }
            else
            {
                MM.Get._prefabPoolManager.ReturnInstance(gameObject, _prefab);
            }
        }
    }
	
	public void SetPrefab(GameObject prefab)
	{
		_prefab = prefab;
	}
	
	public void Reset()
	{
		MonoBehaviour[] mbs = gameObject.GetComponentsInChildren<MonoBehaviour>();
        foreach (MonoBehaviour mb in mbs)
        {
			if(mb != this && mb is IPrefabPoolObject)
			{
				((IPrefabPoolObject)mb).Reset();
			}
		}
		
		_startTime = float.NaN;
	}
}
