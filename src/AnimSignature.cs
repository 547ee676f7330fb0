/// <summary>
/// Named by the `using S = AnimSignature;` aliases of EntityBase and GravityBlockMaster, which never use it.
/// </summary>
public class AnimSignature
{
}

/// <summary>
/// The namespace that KamikazeSlybotControl and LaserTurretActivate import; nothing of it is used.
/// </summary>
namespace Corgi
{
}
