using UnityEngine;

public class KeyObject : MonoBehaviour
{
	public AudioClip _attractSound;

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	public void InsertToKeyHole()
	{
		// Picking the key up and disabling it stops the player carrying or moving it while the
		// hole animates it.
		MM.Get._audioManager.PlaySound(_attractSound, false, transform);
		if (gameObject.GetComponent<MovableObject>())
		{
			gameObject.GetComponent<MovableObject>().PlayerPickup(); 
		}
		if (gameObject.GetComponent<CarryableObject>())
		{
			gameObject.GetComponent<CarryableObject>().DisableObject();
		}
	}
}
