using UnityEngine;

/// <summary>
/// Tags a level geometry tile with its shape; ThemeScript never merges triangle tiles.
/// </summary>
public class ThemeNodeScript : MonoBehaviour
{
	public enum TileType
	{
		SQUARE,
		TRIANGLE
	}

	public TileType tileType = TileType.SQUARE;
}
