using UnityEngine;

/// <summary>
/// Marks a level's prefab pool declaration; LevelManager leaves it running while it pauses the scene.
/// </summary>
public class PoolSpecification : MonoBehaviour
{
}
