using UnityEngine;

/// <summary>
/// Implements an event-activated door with a classic "sliding doors" behaviour.
/// Other child classes may implement positional and other triggering methods.
/// </summary>
public abstract class WorkshopDoor : MonoBehaviour
{
    public GameObject       _doorObject;            // The door model
    public GameObject       _doorObject2;           // The second door model
    private BoxCollider     _collider1;             // Collider relative to _doorObject
    private BoxCollider     _collider2;             // The second collider relative to _doorObject2
    private float           _collider1BaseZ;        // The collider's initial z size
    private float           _collider2BaseZ;        // The second collider's initial z size
    public GameObject       _collisionObject;       // Object associated with a collider to block the way
    public CollisionBehavior _doorCollisionBehavior;
	public AudioClip        _openSound;             // OnOpen sound - assign through inspector
	public AudioClip        _closeSound;            // OnClose sound - assign through inspector

    protected bool          _isOpen;                // Am I open?
    protected float         _openFactor;            // Used to blend position & colliders

    /// <summary>
    /// Runs before the open factor is advanced each frame, so any Open or Close it calls affects
    /// this same frame's motion.
    /// </summary>
    protected abstract void Logic(float t, float dt); // Virtual method for child classes logic (called in Update())

    protected virtual void Awake()
	{
        _isOpen = false;
        _openFactor = 0.0f;
    }

    protected virtual void Start()
    {
        _collider1 = _doorObject.GetComponent<BoxCollider>();
        _collider2 = _doorObject2.GetComponent<BoxCollider>();

        // The base depth must be captured before the first Update shrinks the collider, otherwise
        // the shrunk size would become the base.
        _collider1BaseZ = _collider1.size.z;     // Get the initial z size out of _collider1
        _collider2BaseZ = _collider2.size.z;     // Get the initial z size out of _collider2
    }    
	
    protected virtual void Open()
    {
        _isOpen = true;
		MM.Get._audioManager.PlaySound( _openSound, false, this.transform.position );
    }

    protected virtual void Close()
    {
        _isOpen = false;
		MM.Get._audioManager.PlaySound( _closeSound, false, this.transform.position );
    }

    public void Update()
    {
        float t = PidTimer._time;
        float dt = PidTimer._deltaTime;

        Logic(t, dt);

        if (_isOpen)
        {
            // Opening runs at 4 per second, so a full open takes 0.25 seconds; closing at 1.5 per
            // second takes about 0.67 seconds.
            _openFactor += dt * 4f; 	// so the entire operation takes about 0.25 seconds
        }
        else
        {
            _openFactor -= dt * 1.5f;   // so the entire operation takes about 0.65 seconds
        }

        // The clamp keeps the factor in 0..1, so reversing mid-way resumes from the current point
        // rather than from an overshoot.
        _openFactor = Mathf.Clamp01(_openFactor); // _openFactor should always be between 0.0 and 1.0 inclusive

        // SmoothStep eases both ends; at factor 0.5 it gives 0.5, at 0.25 it gives about 0.16.
        float sf = Mathf.SmoothStep(0f, 1f, _openFactor);

        // Doors' condition
        Vector3 pos = _doorObject.transform.localPosition; // Get the initial values out of transform

        // The two leaves slide apart along z by up to 1.56 each, both offset by the same forward
        // 1.56 base.
        pos.z = Mathf.Lerp(0f, 1.56f, sf);          // Linear interpolation between 0 and 1.56
        _doorObject.transform.localPosition = pos + Vector3.forward * 1.56f;

        // The second leaf mirrors the first, so fully open they sit 3.12 apart.
        pos.z = -pos.z;
        _doorObject2.transform.localPosition = pos + Vector3.forward * 1.56f;

        // Colliders' condition
        _collider1.size = new Vector3(_collider1.size.x, _collider1.size.y, _collider1BaseZ * ((1.0f - sf) * 0.9f + 0.1f));
        // The colliders shrink toward their hinge side but never below 10% of base depth; fully
        // open, a base of 2 leaves 0.2. The centre is re-set to half the new size so the box stays
        // anchored at its edge.
        _collider1.center = new Vector3(_collider1.center.x, _collider1.center.y, _collider1.size.z * 0.5f);

        _collider2.size = new Vector3(_collider2.size.x, _collider2.size.y, _collider2BaseZ * ((1.0f - sf) * 0.9f + 0.1f));
        // Negated centre because the second leaf grows in the opposite z direction.
        _collider2.center = new Vector3(_collider2.center.x, _collider2.center.y, -_collider2.size.z * 0.5f);

        // Condition for disabling doors
        _doorObject.active = (sf >= float.Epsilon && sf <= 1.0f);
        _doorObject2.active = (sf >= float.Epsilon && sf <= 1.0f);

        // An additional door collider (to block the way for a few seconds)
        _collisionObject.active = (sf < 0.1f);

        // Uses the raw factor, not the eased one, so beams are cancelled as soon as the door is
        // just over 10% on its way open.
        _doorCollisionBehavior._devourBeam = (_openFactor > 0.1f);
    }
}
