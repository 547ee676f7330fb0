/*
 * Opens when any player enters a box spanned by two marker transforms. It stays open until no
 * player is in that box or in an oriented zone two units back along the door's forward axis. An
 * activate event toggles a forced-open mode, and an arrow is turned to show the direction.
 */
using UnityEngine;

public class LivingroomDoorOneWay : LivingroomDoor
{
	public bool _isInversed;

	public GameObject _arrowObject;

	public string _loadLevel = string.Empty;

	private BVAABB _aabb;

	private BVOBB _obbOpen;

	public Transform _minObject;

	public Transform _maxObject;

	private Vector3 _min;

	private Vector3 _max;

	private bool _eventOpen;

	protected override void Start()
	{
		base.Start();
		_eventOpen = false;
		_aabb = new BVAABB();
		_obbOpen = new BVOBB();
		// Both axes have z removed and are normalized, so the open zone is built from the door's
		// right and forward directions flattened into the x-y plane.
		Vector3 a = base.transform.right;
		a.z = 0f;
		Vector3 b = base.transform.forward;
		b.z = 0f;
		_obbOpen.SetAxes(a.normalized, b.normalized);
		_obbOpen._extents = new Vector3(0.25f, 1.5f, 1.5f);
		_obbOpen._position = base.transform.position - base.transform.forward * 2f;
		GetMinAndMax();
		_aabb._position = (_min + _max) * 0.5f;
		_aabb._extents = (_max - _min) * 0.5f;
		// The box takes x and y from the markers but a fixed half-depth of 1.5 in z.
		_aabb._extents.z = 1.5f;
		_arrowObject.transform.localEulerAngles = new Vector3(0f, _isInversed ? 180f : 0f, 0f);
	}

	protected override void Logic(float t, float dt)
	{
		bool inBox = false;
		bool inOpenZone = false;
		var players = MM.Get._playerManager.GetPlayers();
		foreach (PlayerBase playerBase in players)
		{
			if (playerBase._aabb.Intersects(_aabb))
			{
				inBox = true;
			}
			if (playerBase._aabb.Intersects(_obbOpen))
			{
				inOpenZone = true;
			}
		}
		// While the event flag is set the door stays open; otherwise the box alone opens it, and
		// it closes only once every player has left both the box and the open zone.
		if (_eventOpen)
		{
			_isOpen = true;
		}
		else if (!_isOpen)
		{
			if (inBox)
			{
				_isOpen = true;
			}
		}
		else if (!inOpenZone && !inBox)
		{
			_isOpen = false;
		}
		if (EditorInterface.Get._layerGameplay)
		{
			_aabb.RenderWireframe(Color.blue);
			_obbOpen.RenderWireframe(Color.black);
		}
	}

	private void OnDrawGizmos()
	{
		if (EditorInterface.Get._layerGameplay)
		{
			// Outside play the bounds are recomputed on each draw, so moving the markers shows at
			// once; during play the values from Start are drawn.
			if (!Application.isPlaying)
			{
				GetMinAndMax();
			}
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0f), new Vector3(_max.x, _max.y, 0f));
			Gizmos.DrawLine(new Vector3(_min.x, _min.y, 0f), new Vector3(_max.x, _min.y, 0f));
			Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0f), new Vector3(_min.x, _min.y, 0f));
			Gizmos.DrawLine(new Vector3(_max.x, _max.y, 0f), new Vector3(_max.x, _min.y, 0f));
			Gizmos.color = Color.white;
		}
	}

	private void GetMinAndMax()
	{
		if ((bool)_minObject && (bool)_maxObject)
		{
			Vector3 position = _minObject.transform.position;
			Vector3 position2 = _maxObject.transform.position;
			_min.x = Mathf.Min(position.x, position2.x);
			_min.y = Mathf.Min(position.y, position2.y);
			_max.x = Mathf.Max(position.x, position2.x);
			_max.y = Mathf.Max(position.y, position2.y);
			return;
		}
		// Without both markers the box is 2 by 2 around the door; a door at (5, 3) gives x from 4
		// to 6 and y from 2 to 4.
		_min = (_max = base.transform.position);
		_min.x -= 1f;
		_min.y -= 1f;
		_max.x += 1f;
		_max.y += 1f;
	}

	public void OnActivateEvent(EventAction ea)
	{
		_eventOpen = !_eventOpen;
	}
}
