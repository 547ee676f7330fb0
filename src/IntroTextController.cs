/*
 * Shows an area's intro text the first time a player touches the child _Collision object. The area
 * name, with spaces turned into underscores, becomes a game-state flag. Once that flag is set, the
 * object destroys itself on start.
 */
using UnityEngine;

public class IntroTextController : PidBehaviour, ICollisionBehaviour
{
	public float _delay = 0;
	public AudioClip _sound;
	
	private string _flagName;

	private GameObject _collider;

	public bool _active = true;

	#region ICollisionBehaviour
	public CollisionBehavior.Type _type { get { return CollisionBehavior.Type.noType; } }
	
	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		// While active, touches are ignored until the delay has counted down to zero. While
		// inactive, a touch acts at once.
		if (_delay != 0 && _active) return;
		
		if (icb._type == CollisionBehavior.Type.player)
		{
			MM.Get._audioManager.PlaySound(_sound, false);
			MM.Get._gameState.SetFlag(_flagName, true);
			
			MM.Get._dialogManager.IntroText();
			// Only the collision child is destroyed, so this component keeps running.
			Destroy(_collider);
		}
	}
	#endregion
	
	public override void Start()
	{
		base.Start();
		
		_flagName = MM.Get._levelManager.GetAreaName(true).Replace(' ', '_');
		
		if (MM.Get._gameState.GetFlag(_flagName))
		{
			Destroy(gameObject);
			return;
		}
		
		_collider = transform.Find("_Collision").gameObject;
		
		_collider.GetComponent<CollisionBehavior>().RegisterListner(this);
	}

	public void OnActivateEvent(EventAction ea)
	{
		if (ea.eventType == EventAction.EventActionType.Activate)
			_active = true;
		else if (ea.eventType == EventAction.EventActionType.Deactivate)
			_active = false;
		else if (ea.eventType == EventAction.EventActionType.Toggle)
			_active = !_active;
	}
	
	public override void Update()
	{
		if (_active)
			_delay = Mathf.Max(_delay - PidTimer._deltaTime, 0);
	}
}
