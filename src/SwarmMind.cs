/*
 * Coordinates a swarm built from its child SwarmBots. Start collects them and calls Initialize on
 * each. Every Update recomputes a weighted swarm center and the list of players both near enough
 * and inside a rectangular zone. Bots read the center and GetClosestPlayer, set _isAwake when
 * waking, and leave through RemoveBot.
 */
using UnityEngine;
using System.Collections.Generic;

public class SwarmMind : MonoBehaviour {
	[HideInInspector] public List<SwarmBot> _swarmBots;
	[HideInInspector] public Vector3 _centerPosition;
	public float _triggerDistance = 10.0f;
	public float _maxDistance = 15.0f;
	public float _extraTriggerDistance;
	
	List<PlayerBase> _players;
	
	public Transform _minObject;
	public Transform _maxObject;
	[HideInInspector] public Vector3 _min;
	[HideInInspector] public Vector3 _max;

	bool _isAwakeInternal;
	public bool _isAwake {
		get { return _isAwakeInternal; }
		set {
			// Any assignment while the flag is false adds _extraTriggerDistance; SwarmBot sets it
			// only while false, so once awake the swarm notices players from farther away.
			if(!_isAwakeInternal) {
				_triggerDistance += _extraTriggerDistance;
			}
			_isAwakeInternal = value;
		}
	}
	
	void Awake() {
		ActivationControl ac = GetComponent<ActivationControl>();
		if(ac != null) {
			ac._activationDistance = new Vector2(_maxDistance,_maxDistance);
		}
	}
	
	void Start() {
		_centerPosition = transform.position;
		_players = new List<PlayerBase>();
		
		GetMinAndMax();

		_swarmBots = new List<SwarmBot>(transform.GetChildCount());
		foreach(Transform t in transform) {
			SwarmBot sb = t.gameObject.GetComponent<SwarmBot>();
			if(sb != null) {
				_swarmBots.Add(sb);
				sb.Initialize(this);
			}
		}
	}
	
	void Update() {
		// Calculate center position, accounting for outlying bots
		if(_swarmBots.Count > 1 || (_swarmBots.Count == 1 && GetClosestPlayer() != null)) {
			Vector3 oldCenter = _centerPosition;
			_centerPosition = Vector3.zero;
			float maxWeight = 0;
			foreach(SwarmBot sb in _swarmBots) {
				// Bots within 4 units of the old center count fully, falling linearly to zero at
				// 6: a bot 5 units away weighs 0.5.
				float weight = 1.0f - Mathf.Clamp01(((sb._aabb._position - oldCenter).magnitude - 4.0f) / 2.0f); // don't count bots that are too far out
				_centerPosition += sb._aabb._position * weight;
				maxWeight += weight;
			}
			if(maxWeight > 0) _centerPosition /= maxWeight;
			else _centerPosition = oldCenter; // if nothing's close then revert to the last location of center
			_centerPosition.z = 0.0f;
		}
		
		// Update player list
		foreach(PlayerBase player in MM.Get._playerManager.GetPlayers()) {
			Vector3 playerRelative = player._aabb._position - _centerPosition;
			playerRelative.z = 0;
			
			Vector3 playerRalative = player._aabb._position - (_min + _max) * 0.5f;
			Vector3 totalSize = (_max - _min) * 0.5f;
			
			bool playerWithinSafetyZone = Mathf.Abs(playerRalative.x) < totalSize.x && Mathf.Abs(playerRalative.y) < totalSize.y;
			// Players join within _triggerDistance and leave beyond _maxDistance, keeping their
			// state in between; leaving the rectangle around the _min and _max midpoint always
			// removes them.
			if(playerRelative.sqrMagnitude > _maxDistance*_maxDistance || !playerWithinSafetyZone) {
				if(_players.Contains(player)) _players.Remove(player);
			}
			if(playerRelative.sqrMagnitude < _triggerDistance*_triggerDistance && playerWithinSafetyZone && !_players.Contains(player)) {
				_players.Add(player);
			}
		}
		
		if(EditorInterface.Get._layerAI) {
			Color color = Color.green;
			color.a = 0.25f;
		}
	}
	
	public PlayerBase GetClosestPlayer() { return GetClosestPlayer(_centerPosition); }
	public PlayerBase GetClosestPlayer(Vector3 position) {
		PlayerBase player = null;
		float value = float.MaxValue;
		// Compares squared x-y distance; returns null with no tracked player, and on ties keeps
		// the earlier one.
		foreach(PlayerBase p in _players) {
			Vector3 playerRelative = p._aabb._position - position;
			playerRelative.z = 0;
			if(playerRelative.sqrMagnitude < value) {
				value = playerRelative.sqrMagnitude;
				player = p;
			}
		}
		return player;
	}
	
	public bool RemoveBot(SwarmBot bot) {
		return _swarmBots.Remove(bot);
	}
	
	void OnDrawGizmos() {
		if(EditorInterface.Get._layerAI) {
			// Outside play mode bounds are recomputed each draw so moved markers show at once.
			if(!Application.isPlaying) {
				GetMinAndMax();
			}
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0), new Vector3(_max.x, _max.y, 0));
			Gizmos.DrawLine(new Vector3(_min.x, _min.y, 0), new Vector3(_max.x, _min.y, 0));
			Gizmos.DrawLine(new Vector3(_min.x, _max.y, 0), new Vector3(_min.x, _min.y, 0));
			Gizmos.DrawLine(new Vector3(_max.x, _max.y, 0), new Vector3(_max.x, _min.y, 0));
			Gizmos.color = Color.white;
		}
	}
	
	void GetMinAndMax() {
		// Component-wise min and max let the markers sit at either corner; without both, the zone
		// is a 2 by 2 square around the mind.
		if(_minObject && _maxObject) {
			Vector3 tmin = _minObject.transform.position;
			Vector3 tmax = _maxObject.transform.position;
			_min.x = Mathf.Min(tmin.x, tmax.x);
			_min.y = Mathf.Min(tmin.y, tmax.y);
			_max.x = Mathf.Max(tmin.x, tmax.x);
			_max.y = Mathf.Max(tmin.y, tmax.y);
		} else {
			_min = _max = transform.position;
			_min.x -= 1.0f;
			_min.y -= 1.0f;
			_max.x += 1.0f;
			_max.y += 1.0f;
		}
	}
}
