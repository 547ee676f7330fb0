using UnityEngine;

/// <summary>
/// A camera effect placed in a level (shakes, zooms, fixed views): its static mutator is on from
/// Activate until Deactivate, its timed mutator plays once on Trigger (and on Activate). With a
/// _trigger, the modifier is activated while the camera-controlling player is inside the
/// trigger's bounds and deactivated when the player leaves them.
/// </summary>
public class CameraModifier : MonoBehaviour
{
	public CameraMutatorStatic _cameraMutatorStatic;
	public CameraMutatorTimed _cameraMutatorTimed;

	/// <summary>
	/// The volume that switches the modifier; disabled, it switches nothing.
	/// </summary>
	public Collider _trigger;

	bool _active;
	bool _playerInside;

	void Update()
	{
		if (_trigger == null || !_trigger.enabled)
		{
			return;
		}
		PlayerBase player = MM.Get._playerManager.GetCameraController();
		bool inside = false;
		if (player != null)
		{
			// Only x and y count: the players move on the plane z = 0.
			Vector3 p = player.GetCameraCenter();
			Bounds bounds = _trigger.bounds;
			inside = p.x >= bounds.min.x && p.x <= bounds.max.x && p.y >= bounds.min.y && p.y <= bounds.max.y;
		}
		if (inside != _playerInside)
		{
			_playerInside = inside;
			if (inside)
			{
				Activate();
			}
			else
			{
				Deactivate();
			}
		}
	}

	public void Activate()
	{
		_active = true;
		if (_cameraMutatorStatic != null)
		{
			_cameraMutatorStatic.Activate(transform.position);
		}
		Trigger();
	}

	public void Deactivate()
	{
		_active = false;
		if (_cameraMutatorStatic != null)
		{
			_cameraMutatorStatic.Deactivate();
		}
		if (_cameraMutatorTimed != null)
		{
			_cameraMutatorTimed.Deactivate();
		}
	}

	/// <summary>
	/// Plays the timed mutator from its start.
	/// </summary>
	public void Trigger()
	{
		if (_cameraMutatorTimed != null)
		{
			_cameraMutatorTimed.Activate(transform.position);
		}
	}

	/// <summary>
	/// An event connection: Activate restarts the modifier, Deactivate ends it, Toggle switches it.
	/// </summary>
	public void OnActivateEvent(EventAction ea)
	{
		if (ea.eventType == EventAction.EventActionType.Activate || (ea.eventType == EventAction.EventActionType.Toggle && !_active))
		{
			Activate();
		}
		else if (ea.eventType == EventAction.EventActionType.Deactivate || ea.eventType == EventAction.EventActionType.Toggle)
		{
			Deactivate();
		}
	}
}
