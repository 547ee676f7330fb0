/*
 * Hides a room's covering meshes while any player, live grape or non-wild beam overlaps the room's
 * collision boxes, and shows them again _delay seconds after everything has left. Awake turns the
 * box colliders under "_Collision" into BVAABBs and then destroys that object. It also fills in
 * ActivationControl's area when it is unset. Update counts overlaps each frame and starts Animate
 * on the edges of that count. Animate flips renderers one at a time in random order.
 */
using UnityEngine;
using System.Collections;

public class HiddenRoom : MonoBehaviour
{
    bool _isTriggered;
    bool _isShown;
    float _timer;
    bool _animating;
    MeshRenderer[] _meshes;

    public GameObject[] _additionalObjects;
    public AudioClip _audioAppear;
    public AudioClip[] _audioFlip;

    public float _delay = 1.0f;
    public float _animationSpeed = 0.08f;

    BVAABB[] _aabbs;
    int _activeCount;

    public void Awake() {
        Transform coll = transform.Find("_Collision");
        if (coll != null) {
            // One slot per child, with the slot index matching the child index.
            _aabbs = new BVAABB[coll.GetChildCount()];
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            // Index -1 stands for a collider on "_Collision" itself; it widens the overall bounds
            // but gets no AABB of its own.
            for (int i = -1; i < coll.GetChildCount(); i++) {
                BoxCollider box;
                if (i == -1) box = coll.GetComponent<BoxCollider>();
                else         box = coll.GetChild(i).GetComponent<BoxCollider>();
                if (box != null) {
                    Vector2 boxMin, boxMax;
                    boxMin.x = box.bounds.center.x - box.bounds.extents.x;
                    boxMin.y = box.bounds.center.y - box.bounds.extents.y;
                    boxMax.x = box.bounds.center.x + box.bounds.extents.x;
                    boxMax.y = box.bounds.center.y + box.bounds.extents.y;
                    if (boxMin.x < min.x) min.x = boxMin.x;
                    if (boxMin.y < min.y) min.y = boxMin.y;
                    if (boxMax.x > max.x) max.x = boxMax.x;
                    if (boxMax.y > max.y) max.y = boxMax.y;
                    if (i == -1) continue;
                    _aabbs[i] = new BVAABB();
                    _aabbs[i]._position = new Vector3((boxMin.x+boxMax.x)*0.5f, (boxMin.y+boxMax.y)*0.5f, 0);
                    _aabbs[i]._extents.x = Mathf.Abs(boxMax.x-boxMin.x)*0.5f;
                    _aabbs[i]._extents.y = Mathf.Abs(boxMax.y-boxMin.y)*0.5f;
                }
            }
            // All bounds are read before the collision object is destroyed.
            Destroy(coll.gameObject);
            ActivationControl actControl = GetComponent<ActivationControl>();
            // Negative distances on both axes count as unset. The union of the boxes then gives a
            // half-size and centre: min (0,0) and max (10,4) give distance (5,2) and location
            // (5,2).
            if (actControl != null && actControl._activationDistance.x < 0 && actControl._activationDistance.y < 0) {
                actControl._activationDistance = new Vector2((max.x-min.x)*0.5f, (max.y-min.y)*0.5f);
                actControl.SetActivationLocation(new Vector2((max.x+min.x)*0.5f, (max.y+min.y)*0.5f));
            }
        }
    }

    public void Start()
    {
        _meshes = GetComponentsInChildren<MeshRenderer>();
        _isTriggered = false;
        _isShown = true;
        // A timer already past _delay means the show check in Update cannot fire before anything
        // has entered; the room starts shown.
        _timer = 999;
        _animating = false;
    }

    public void Update()
    {
        if( PidTimer._isPaused ) {
            return;
        }
        float dt = PidTimer._deltaTime;

        int activeCount = 0;

        // One object overlapping several boxes adds several counts, but only zero versus non-zero
        // matters.
        foreach (PlayerBase p in MM.Get._playerManager.GetPlayers())
            foreach (var aabb in _aabbs)
                if (aabb.Intersects(p._aabb))
                    activeCount ++;
                
        foreach (GravityGrape grape in GravityGrape._ALL_GRAPES)
            if (!grape._removed)
                foreach (var aabb in _aabbs)
                    if (aabb.Contains(grape.transform.position))
                        activeCount ++;

        foreach (GravityBeam gb in GravityBeam._ALL_BEAMS)
            if (gb._type != GravityGrape.Type.WildBeam && !gb.IsDisabled())
                foreach (var aabb in _aabbs)
                    if (gb.OBB.Intersects(aabb))
                        activeCount ++;

        // Hiding starts only on the frame the count rises from zero, and only if the room is
        // shown.
        if (activeCount > 0 && _activeCount == 0) {
            _isTriggered = true;
            if( _isTriggered && _isShown ) {
                StopAllCoroutines();
                _animating = false;
                StartCoroutine( Animate( false ) );
            }
        } else if (activeCount == 0 && _activeCount > 0) {
            _isTriggered = false;
        }

        _activeCount = activeCount;
        
        if (_isTriggered) {
            _timer = 0.0f;
        } else {
            // The show starts on the one frame the timer crosses _delay. With _delay 1, a timer of
            // 0.98 and dt 0.03 give 1.01, so it starts that frame.
            if (_timer < _delay && _timer+dt >= _delay) {
                StopAllCoroutines();
                _animating = false;
                StartCoroutine( Animate( true ) );
            }
            _timer += dt;
        }
    }

    IEnumerator Animate( bool show )
    {
        // Set at once, before waiting, so Update sees the target state even while an older
        // animation runs.
        _isShown = show;
        // Waits until any other running Animate has finished before flipping renderers.
        while( _animating ) {
            yield return null;
        }
        _animating = true;

        if( !show && _audioAppear != null )
            MM.Get._audioManager.PlaySound( _audioAppear, false, transform.position );

        // Extra objects appear before the meshes fade in, and disappear only after the meshes are
        // hidden.
        if( show ) {
            foreach( GameObject go in _additionalObjects ) {
                go.SetActiveRecursively( show );
            }
        }

        int tries = 0;
        int count = 0;
        while( true ) {
            int index = UnityEngine.Random.Range( 0, _meshes.Length );
            MeshRenderer mr = _meshes[index];
            // Only renderers not yet in the target state count toward the total. Random picks may
            // repeat, so the loop also stops after 50 picks per mesh, for example 500 for 10
            // meshes.
            if( mr.enabled == ! show ) {
                count ++;
                mr.enabled = show;
                if( _audioFlip.Length > 0 )
                    MM.Get._audioManager.PlaySound( _audioFlip[ UnityEngine.Random.Range( 0, _audioFlip.Length ) ], false, transform.position );
                yield return new WaitForSeconds( _animationSpeed );
            }
            tries ++;
            if( count == _meshes.Length || tries > 50 * _meshes.Length ) {
                break;
            }
        }

        // Forces every renderer into the final state in case the pick limit ended the loop early.
        foreach( MeshRenderer mr in _meshes ) {
            mr.enabled = show;
        }

        if( !show ) {
            foreach( GameObject go in _additionalObjects ) {
                go.SetActiveRecursively( show );
            }
        }
        _animating = false;
    }

}
