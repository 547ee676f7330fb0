/*
 * Launches a player along the pad's up axis, flattened onto the XY plane, when the player touches
 * the pad's collision part with id "Jump". A 0.225 s cooldown blocks repeat launches. Each launch
 * restarts the pad animation, spawns an effect and plays a sound. Start registers the pad with its
 * CollisionBehavior so OnTouch is called. Update keeps an oriented box one unit up the pad and
 * stretches _collider to follow the animated top point.
 */
using UnityEngine;

public class Jumppad : MonoBehaviour, ICollisionBehaviour {
    
    const string ANIMATION_NAME = "Take 001";
    
    public BoxCollider _collider;

    public GameObject _effect;

    private Animation _animation;
    private Transform _topPoint;

    private BVOBB _boundingVolume;
    private float _cooldownTimer;

    public AudioClip _audioJump;

    private float _lastHeight;

    public float _force = 22.5f;

    #region ICollisionBehaviour Members

    public void Start() {
        
        Transform t = transform.FindChild("_Graphics");
        if( !_animation ) {
            _animation = t.GetComponent<Animation>();
        }
        _topPoint = t.FindChild("top/_topPoint");

        _boundingVolume = new BVOBB();
        // An oriented box 0.8 by 0.2 by 0.8 units; Update positions and orients it each frame.
        _boundingVolume._extents = new Vector3(0.4f, 0.1f, 0.4f);

        _cooldownTimer = 0.0f;

        CollisionBehavior c = t.Find("_Collision").GetComponent<CollisionBehavior>();
        c.RegisterListner(this);
    }

    public void OnEnable() {
        
        if( !_animation ) {
            _animation = transform.FindChild("_Graphics").GetComponent<Animation>();
        }
        if( _animation ) {
            // Plays, samples, rewinds and stops the clip twice, leaving the model posed at time
            // zero and not playing.
            _animation.gameObject.active = true;
            _animation.enabled = true;
            _animation[ANIMATION_NAME].enabled = true;
            _animation.Play();
            _animation.Sample();
            _animation.Rewind();
            _animation.Sample();
            _animation.Stop();
            _animation[ANIMATION_NAME].normalizedTime = 0.0f;
            _animation.Play();
            _animation.Sample();
            _animation.Rewind();
            _animation.Stop();
        }
        else {
            Debug.LogError("NoAnimation!");
        }
    }

    public void OnDisable() {
        if( !_animation && transform.FindChild("_Graphics")) {
            _animation = transform.FindChild("_Graphics").GetComponent<Animation>();
        }
    }

    public void Update() {
        //Rotate around Z-axis
        Vector3 right = transform.right;
        right.z = 0.0f;
        right.Normalize();

        Vector3 up = transform.up;
        up.z = 0.0f;
        up.Normalize();
        
        

        // The box sits one unit along the pad's up axis and uses its flattened right and up axes.
        _boundingVolume._position   = transform.position + transform.up * 1.0f;
        _boundingVolume.SetAxes(right, up);
        if( EditorInterface.Get._layerCollision ) {
            _boundingVolume.RenderWireframe( Color.green );
        }

        //collision
        if (_cooldownTimer > 0.0f) {
            _cooldownTimer -= PidTimer._deltaTime;
            if (_cooldownTimer < 0.0f) {
                _cooldownTimer = 0.0f;
            }
        }

        //scaling mesh
        float newHeight = (_topPoint.position - transform.position).magnitude/transform.lossyScale.y;
        if (newHeight != _lastHeight) {
            //positioning collider
            Vector3 newPos = _collider.transform.localPosition;
            newPos.y = newHeight * 0.5f;
            _collider.transform.localPosition  = newPos;

            //scale collider
            newPos = _collider.size;
            newPos.y = newHeight;
            _collider.size=newPos;
        }
        _lastHeight=newHeight;
    }

    public CollisionBehavior.Type _type {
        get {
            return CollisionBehavior.Type.noType;
        }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {
        // Ignores anything that is not a player, any touch during cooldown, and touches on parts
        // whose id is not "Jump".
        if( icb._type != CollisionBehavior.Type.player ||
            _cooldownTimer > 0.0f ||
            args._myCollisionBehavior._id != "Jump" ) {
            return;
        }
        
        PlayerBase p = icb as PlayerBase;

        Vector3 up = transform.up;
        up.z = 0.0f;
        up.Normalize();

        // The player's speed is zeroed first, so every launch has the same strength. With up
        // (0,1,0) and force 22.5, the push is (0,22.5,0).
        p._speed = Vector3.zero;
        p.Push(up*_force);
        _cooldownTimer = 0.225f;

        AnimationState state = _animation[ANIMATION_NAME];
        state.enabled = true;
        state.weight = 1.0f;
        // Restarts the jump clip from the beginning at full weight.
        state.time = 0.0f;

        // The effect appears one unit up the pad, turned 90 degrees about Y, and is parented to
        // the pad's parent rather than to the pad.
        GameObject go = (GameObject)Instantiate(_effect, transform.position + transform.up, transform.rotation * Quaternion.Euler(0.0f, 90.0f, 0.0f));
        go.transform.parent = transform.parent;
        
        p.ActivateTrail();

        MM.Get._audioManager.PlaySound( _audioJump, false, this.transform.position );
    }

    #endregion

}
