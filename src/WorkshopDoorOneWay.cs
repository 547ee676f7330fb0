using UnityEngine;

/// <summary>
/// Implements a one-way door - opens on collision, closes on colision-leaving or colision-parameter-changing
/// </summary>
public class WorkshopDoorOneWay : WorkshopDoor
{
    public bool         _isInversed;        // We need to be able to change the open direction :D
    public GameObject   _arrowObject;       // Changing the arrow i need to know the direction of my movement

    private BVAABB      _aabb;              // Bounding AABB
    private BVOBB      _obbOpen;            // Bounding OBB

    public Transform    _minObject;         // Open volume - lower limit
    public Transform    _maxObject;         // Open volume - upper limit
    private Vector3     _min;   // Cause for bouding boxes
    private Vector3     _max;   // we're interested only in x and y so imagine them as if they were 2D
    
    private bool        _eventOpen;         // So the event's state can be stored
    

	protected override void Start ()
    {
		base.Start();

        _eventOpen = false;

        _aabb = new BVAABB();   // Bounding AABB
        _obbOpen = new BVOBB(); // Bounding OBB

        // Z is dropped from both axes so the OBB test is planar in x and y, matching the 2D open
        // volume.
        Vector3 right = transform.right;
        right.z = 0f;
        Vector3 forward = transform.forward;
        forward.z = 0f;
        _obbOpen.SetAxes(right.normalized, forward.normalized);
	    _obbOpen._extents = new Vector3(0.25f, 1.5f, 1.5f);
        // The closing volume sits 2 units behind the door, so a player who has just passed keeps
        // it open.
        _obbOpen._position = transform.position - transform.forward * 2f;

        GetMinAndMax();
        _aabb._position = (_min + _max) * 0.5f; // Same story as with the OBB
        _aabb._extents = (_max - _min) * 0.5f;
        // A fixed z depth of 1.5 lets players at any depth within that range intersect the
        // otherwise 2D box.
        _aabb._extents.z = 1.5f;

        _arrowObject.transform.localEulerAngles = new Vector3(0, _isInversed ? 180.0f : 0.0f, 0.0f);
	}
	
	protected override void Logic(float t, float dt)
    {
        
        bool inB = false; // OBB
        bool inA = false; // AABB
        foreach (PlayerBase p in MM.Get._playerManager.GetPlayers()) // Loop trough all players
        {
            if (p._aabb.Intersects(_aabb))      // If I intersect AABB
            {
                inA = true;                     //      inA => true
            }
            if (p._aabb.Intersects(_obbOpen))   // If I intersect OBB
            {
                inB = true;                     //      inB => true
            }
        }
        // An event-held open overrides proximity and the door never closes here while it is set;
        // after the event clears, the door closes only when no player is in either volume.
        if (_eventOpen && !_isOpen) { Open(); } // If there's an event and the door isn't open => Open()
        else if (!_eventOpen)                   // If there's no event        
        {
            // Only the AABB can open the door; the OBB merely keeps it open, which is what makes
            // it one-way.
            if (!_isOpen) { if (inA) { Open(); } }      // If the door isn't open and _inA is true => Open()
            else { if (!inB && !inA) { Close(); } }     // If the door is open and _inB and _inA is false => Close()
        }
        if (EditorInterface.Get._layerGameplay) // Debuging things
        {
            _aabb.RenderWireframe(Color.blue);
            _obbOpen.RenderWireframe(Color.black);
        }
	}

    private void OnDrawGizmos()     // Not used in game so we don't need to worry about performance
    {
        if (EditorInterface.Get._layerGameplay) // Debuging things
        {
            // Outside play mode, bounds are recomputed each draw so moving the limit objects
            // updates the gizmo.
            if (!Application.isPlaying) { GetMinAndMax(); } // Real-time updates

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0), new Vector3(_max.x, _max.y, 0));
            Gizmos.DrawLine(new Vector3(_min.x, _min.y, 0), new Vector3(_max.x, _min.y, 0));
            Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0), new Vector3(_min.x, _min.y, 0));
            Gizmos.DrawLine(new Vector3(_max.x, _max.y, 0), new Vector3(_max.x, _min.y, 0));
            Gizmos.color = Color.white;
        }
    }

    /// <summary>
    /// Min and max are taken per axis, so the two limit objects may be placed in either order.
    /// Without both, the box is 2 by 2 around the door.
    /// </summary>
    private void GetMinAndMax()
    {
        if (_minObject && _maxObject)
        {
            Vector3 p1 = _minObject.transform.position;
            Vector3 p2 = _maxObject.transform.position;

            _min.x = Mathf.Min(p1.x, p2.x);
            _min.y = Mathf.Min(p1.y, p2.y);

            _max.x = Mathf.Max(p1.x, p2.x);
            _max.y = Mathf.Max(p1.y, p2.y);
       }
       else
       {
            //default
            _min = _max = transform.position;
            _min.x -= 1.0f;
            _min.y -= 1.0f;

            _max.x += 1.0f;
            _max.y += 1.0f; 
       }
    }

    public void OnActivateEvent(EventAction ea)
    {
        // Each event flips the held-open state, so a second event releases it.
        _eventOpen = !_eventOpen; // Activate the door
    }
}
