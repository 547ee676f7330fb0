/*
 * Scene component holding the popup and advertisement textures and the music clips that UpsellMenu
 * looks up and reads.
 */
using UnityEngine;

public class UpsellMenuResources : MonoBehaviour 
{
	public	Texture2D[]						_popUpImages;
	public	Texture2D[]						_advertisementImages;
	public	AudioClip               		_appearClip;
	public	AudioClip               		_appearClipLoop;
}
