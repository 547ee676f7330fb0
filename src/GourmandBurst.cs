/*
 * A burst hazard that blinks its renderers for a six-second warning, then grows in x and y at 25
 * units per second for eight seconds before destroying itself. Touches that enter it deal _damage.
 */
using UnityEngine;

public class GourmandBurst : PidBehaviour, ICollisionBehaviour {
    
    public Damage _damage;
    private float _warningTime;
    private MeshRenderer[] _renderers;

    private float _growSpeed = 25f;
    private float _timeAlive = 8f;
    private float _startWarningTime = 6f;

    public override void Start()
    {
        CollisionBehavior cb = transform.Find("_Collision").GetComponent<CollisionBehavior>();
        cb.RegisterListner(this);
        _renderers = GetComponentsInChildren<MeshRenderer>();
        _warningTime = _startWarningTime;
    }

    public override void Update()
    {
        if (PidTimer._isPaused)
            return;

		//Delta time
		var dt = PidTimer._deltaTime;

        if (_warningTime > 0f)
        {
            float prevTime = _warningTime;
            _warningTime -= dt;
            // The blink period shrinks as the warning runs out. At the start it is 6*15/50 = 1.8
            // seconds. When 3 seconds remain it is 3*7.875/50, about 0.47 seconds, and near the
            // end it is 0.05*0.75/50.
            float beepSpeed = Mathf.Max(0.05f, prevTime) * Mathf.Lerp(15f, 0.75f, 1f - (_warningTime / _startWarningTime)) / 50f;
            // The renderers are visible during the first half of each period and stay on once the
            // warning is over.
            bool renderState = _warningTime <= 0f || (_warningTime % beepSpeed <= beepSpeed * 0.5f);
            foreach (Renderer r in _renderers)
                r.enabled = renderState;
            return;   
        }                             

		transform.localScale += new Vector3(1f, 1f) * _growSpeed * dt;
		_timeAlive -= dt;
        if (_timeAlive <= 0f)
            Destroy(gameObject);
    }

    #region ICollisionBehaviour Members

    public CollisionBehavior.Type _type
    {
        get { return CollisionBehavior.Type.bullet; }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        if (args._collisionType != CollisionBehavior.CollisionType.enter)
            return;

        // Only damageable targets whose collision behaviour accepts damage are hit, filtered by
        // the damage's player-only and ignore-player settings.
        if (icb is IDamageable && args._collisionBehavior.AcceptsCategory(CollisionBehavior.Category.damage))
        {
            if (_damage._onlyPlayer && !(icb is PlayerBase)) return;
            if (_damage._ignorePlayer && (icb is PlayerBase)) return;
            (icb as IDamageable).TakeDamage(_damage);
        }
    }
    #endregion
}
