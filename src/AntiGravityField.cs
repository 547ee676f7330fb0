/*
 * Plays a swallow sound at a given position through the shared audio manager.
 */
using UnityEngine;

public class AntiGravityField : MonoBehaviour
{
    [HideInInspector]
    public AudioClip	_swallowSound;

    public void PlaySwallowSound(Vector3 pos)
    {
        MM.Get._audioManager.PlaySound(_swallowSound, false, pos);
    }
}
