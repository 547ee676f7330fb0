/// <summary>
/// Abstract base for managers, which must supply a timed per-frame update and a teardown.
/// </summary>
public abstract class BaseManager
{
public abstract void InternalUpdate(float time, float deltaTime);
public abstract void OnDestroy();
}
