/*
 * Abstract base for managers set up without arguments and resettable.
 */
using UnityEngine;

public abstract class StaticManager : BaseManager
{
    public abstract void Initialize();
    public abstract void Reset();

    public virtual void OnApplicationFocus(bool focus)
    {
        return;
    }
}
