/// <summary>
/// The game camera (CameraBase), as LookAtScript holds it.
/// </summary>
public interface ICameraBase
{
}
