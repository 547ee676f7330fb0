/// <summary>
/// Base of every enemy state: keeps the owning enemy for subclasses and declares the Enter, Exit,
/// Update and state-ID hooks they implement.
/// </summary>
public abstract class EnemyState
{
    public EnemyState(IntelligentEnemy enemy)
    {
        this._enemy = enemy;
    }

    public virtual void Destroy()
    {
    }

    public abstract void Enter(float t, float dt, EnemyStateID oldStateID);

    public abstract void Exit(float t, float dt, EnemyStateID newStateID);

    public abstract void Update(float t, float dt);

    public abstract EnemyStateID GetStateID();

    protected IntelligentEnemy _enemy;
}
