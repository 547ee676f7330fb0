/*
 * Holds one corner choice for this object, bottom right by default.
 */
using UnityEngine;

public class Anchor : MonoBehaviour
{
	public enum Corner { TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT };

	public Corner _corner = Corner.BOTTOM_RIGHT;
}
