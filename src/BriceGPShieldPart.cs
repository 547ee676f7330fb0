/*
 * Makes a shield piece swallow gravity grapes of the NormalBeam type. It removes the grape, plays
 * the optional denied sound and reports the collision as handled; other grape types return false.
 */
using UnityEngine;

public class BriceGPShieldPart : MonoBehaviour
{
    public AudioClip _audioDenied;

	private void Start()
    {
        CollisionBehavior cb = transform.FindChild( "_Collision" ).GetComponent<CollisionBehavior>();
        cb._onGrapeCollideCallback += OnGrapeCollide;
        cb._collideWithGrape = true;
	}

    public bool OnGrapeCollide(GravityGrape gg)
    {
        if (gg._type == GravityGrape.Type.NormalBeam)
        {
            gg.Remove();

            if (_audioDenied != null)
            {
                MM.Get._audioManager.PlaySound(_audioDenied, false, transform.position);
            }

            return true;
        }

        return false;
    }
}
