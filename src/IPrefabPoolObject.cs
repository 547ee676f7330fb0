using UnityEngine;

/// <summary>
/// This interface is implemented on classes that are to be pooled and managed by an instance of <code>LiteralPrefabPool.cs</code>
/// </summary>
public interface IPrefabPoolObject
{
    /// <summary>
    /// This is called by the pool necessarily. Either contained in IPrefab?
    /// </summary>
    /// <param name="prefab"></param>
    void SetPrefab(GameObject prefab);

    /// <summary>
    /// This is optional and is used as a reset cycle between each object pooling cycle. 
    /// </summary>
    void Reset();
}
