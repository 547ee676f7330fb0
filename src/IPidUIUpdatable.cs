/// <summary>
/// Contract for UI parts that update with a controller and a time delta.
/// </summary>
public interface IPidUIUpdatable
{
    void Update(Controller c, float delta);
}
