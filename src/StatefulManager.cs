/*
 * Abstract base for managers restored from saved metadata and bytes.
 */
using UnityEngine;

public abstract class StatefulManager : BaseManager
{
	public abstract void Initialize(StateMetaData metaData, byte[] data);
	public abstract byte[] SaveState();
}
