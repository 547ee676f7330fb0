/*
 * Tags a GameObject with a surface type chosen from the Type list, defaulting to DEFAULT.
 */
using UnityEngine;

[AddComponentMenu("Audio/AudioEnvironment")]
public class AudioEnvironment
: MonoBehaviour
{
	public enum Type
	{
		DEFAULT,
		GRAVITY_PROOF,
		WOOD,
		STONE,
		CARPET,
		TILE,
		METAL,
	}

	public Type _type = Type.DEFAULT;
}
