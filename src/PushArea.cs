/*
 * Pushes players along the area's up axis when they enter an oriented box built from the
 * transform, with localScale used as extents. A push starts at _speed and falls off linearly:
 * speed 10 with falloff 5 lasts 2 s and moves a player 10 units. With _onFirstFrame set, it
 * instead pushes overlapping players once and destroys itself.
 */
using UnityEngine;

public class PushArea : MonoBehaviour 
{
	public bool _anyDirection;

	public float _speed = 10.0f;
	public float _falloff = 5.0f;

	public bool _onFirstFrame;

	private BVOBB _obb;
	private float[] _speeds;
	private bool[] _inside;

	public void Start() 
	{
		_obb = new BVOBB();
		_obb._position = transform.position;
		_obb._extents = transform.localScale;

		// Axes are flattened to the XY plane so a tilted transform still gives a 2D box.
		Vector3 right = transform.right;
		right.z = 0;
		right.Normalize();

		Vector3 up = transform.up;
		up.z = 0;
		up.Normalize();

		_obb.SetAxes(right, up);

		// Per-player arrays indexed by _playerNum, so only player numbers 0 and 1 fit.
		_speeds = new float[2];
		_speeds[0] = 0;
		_speeds[1] = 0;
		_inside = new bool[2];
		_inside[0] = false;
		_inside[1] = false;
	}

	public void Update() 
	{
		// on first frame, force everyone forward
		if(_onFirstFrame)
		{
			foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
			{
				if(_obb.Intersects(player._aabb))
				{
					player.Push(this.transform.up * _speed);
				}
			}

			Destroy(gameObject);
			return;
		}

		// else push intersectors

		float dt = PidTimer._deltaTime;
		foreach(PlayerBase player in MM.Get._playerManager.GetPlayers())
		{
			if(player._aabb.Intersects(_obb))
			{
				if(_inside[player._playerNum] == false)
				{
					_inside[player._playerNum] = true;
					// A push starts only on entry and only when the player moves along the push
					// direction, unless _anyDirection is set.
					if(Vector3.Dot(player._speed, this.transform.up) > 0 || _anyDirection)
					{
						_speeds[player._playerNum] = _speed;
					}
				}
			}
			else
			{
				_inside[player._playerNum] = false;
			}
			
			// Active pushes keep moving and decaying after the player leaves the area.
			player._aabb._position += transform.up * _speeds[player._playerNum] * dt;
			_speeds[player._playerNum] = Mathf.Max(0.0f, _speeds[player._playerNum] - dt * _falloff);
		}

		if(EditorInterface.Get._layerGameplay)
		{
			// Depth is zeroed just for drawing so the wireframe renders flat, then restored.
			float depth = _obb._extents.z;
			_obb._extents.z = 0;
			_obb.RenderWireframe(Color.yellow);
			_obb._extents.z = depth;
		}
	}

	void OnDrawGizmos() 
	{
		if(EditorInterface.Get._layerGameplay)
		{
			Vector3 trans = this.transform.right * this.transform.localScale.x;
			Vector3 up = this.transform.up * this.transform.localScale.y;

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(this.transform.position + trans + up, this.transform.position - trans + up);
			Gizmos.DrawLine(this.transform.position + trans - up, this.transform.position - trans - up);
			Gizmos.DrawLine(this.transform.position - trans - up, this.transform.position - trans + up);
			Gizmos.DrawLine(this.transform.position + trans - up, this.transform.position + trans + up);
			Gizmos.color = Color.white;
		}
	}
}
