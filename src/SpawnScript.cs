using UnityEngine;


public class SpawnScript : MonoBehaviour
{
	public GameObject objectToSpawn;
	
	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(this.transform.position, "Light Gizmo.tiff");
	}

	// Use this for initialization
	void Start()
	{
	
	}

	/// <summary>
	/// Each activation event of any type spawns another instance; nothing limits the count.
	/// </summary>
	public void OnActivateEvent(EventAction ea)
	{
		if(objectToSpawn != null)
			Instantiate(objectToSpawn, this.transform.position, this.transform.rotation);
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}
}
