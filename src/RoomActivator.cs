/*
 * Wakes the ActivationControl children of a room once the main camera's view, widened by half the
 * room's size, covers the room's centre. Start reads the room's corners from two marker
 * transforms, or uses defaults of ±1. Update tests the camera each frame and calls SetActive(true)
 * the first time the test passes. Activation only goes one way, because SetActive never changes
 * the children when asked to deactivate.
 */
using UnityEngine;

public class RoomActivator:PidBehaviour
{
	public Transform _minObject;
	public Transform _maxObject;
	Vector3 _min;
    Vector3 _max;
	bool _active = false;

    public override void Start()
    {
		_min = new Vector3(-1.0f, -1.0f, 0.0f);
    	_max = new Vector3(1.0f, 1.0f, 0.0f);

	    if(_minObject)
	    {
	    	_min = _minObject.transform.position;
	    }

	    if(_maxObject)
	    {
	    	_max = _maxObject.transform.position;
	    }

	    SetActive(false);
    }

    public override void Update()
    {
		Camera gameCamera = MM.Get._cameraManager.GetMainCamera().camera;
		Vector3 campos = gameCamera.transform.position;

		float distance = Mathf.Abs(campos.z - _min.z);
		// This is the half-height of the view at the room's depth: distance times the tangent of
		// half the vertical field of view (fov * PI/360 is that half-angle in radians). For
		// example, fov 60 and distance 10 give 5.77, and an aspect of 1.5 then gives a half-width
		// of 8.66.
		float hent = Mathf.Abs(distance * Mathf.Tan(gameCamera.fov * Mathf.PI / 360));
		float vent = hent * gameCamera.aspect;

		// Adding the room's half-sizes turns the centre-point test below into an overlap test
		// between the view rectangle and the room rectangle.
		vent += (_max.x - _min.x) * 0.5f;
		hent += (_max.y - _min.y) * 0.5f;

		Vector3 d = ((_max + _min) * 0.5f) - campos;

		bool wantActive = (Mathf.Abs(d.x) <= vent && Mathf.Abs(d.y) <= hent);
		if(wantActive && !_active)
		{
			SetActive(true);
		}
	}

	void SetActive(bool b)
	{
		if(b == _active)
		{
			return;
		}

		_active = b;

		foreach(Transform t in transform)
		{
			// The corner markers are children too, so they are skipped.
			if(t==_minObject || t==_maxObject)
			{
				continue;
			}

			ActivationControl ac = t.gameObject.GetComponent<ActivationControl>();
			if(ac!=null)
			{
				if(b)
				{
					ac.SetMinDeactivationTime(30.0f);
					ac._disableAutoActivate = false;
				}
			}
		}
	}

	#region [Debug]
	void OnDrawGizmos ()
    {
		if(EditorInterface.Get._layerRoomActivators)
		{
			if(!Application.isPlaying)
			{
				if(_minObject)
				{
					_min = _minObject.transform.position;
				}

				if(_maxObject)
				{
					_max = _maxObject.transform.position;
				}
			}

		    // Green when the corners run min-to-max on both axes, red when they are swapped.
		    Gizmos.color = (_min.x <= _max.x && _min.y <= _max.y) ? Color.green : Color.red;

	        Gizmos.DrawLine (new Vector3 (_min.x, _max.y), new Vector3 (_max.x, _max.y));
	        Gizmos.DrawLine (new Vector3 (_min.x, _min.y), new Vector3 (_max.x, _min.y));
	        Gizmos.DrawLine (new Vector3 (_min.x, _max.y), new Vector3 (_min.x, _min.y));
	        Gizmos.DrawLine (new Vector3 (_max.x, _max.y), new Vector3 (_max.x, _min.y));

            Gizmos.color = Color.white;
	    }
    }
	#endregion
}
