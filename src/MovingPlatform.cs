/*
 * Moves a platform along a path made of its start position and its children tagged ControlPoint,
 * either looping back through the start, bouncing between the ends, or jumping back to the first
 * point. Start builds the points and their arrival times, optionally places the platform part way
 * along, and stores that state for _loopTime resets. Update asks GetNextPosition for the point at
 * path time _time2 and LateUpdate commits it, so the transform trails the path by one frame while
 * _deltaPosition holds the coming step.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatform : DynamicPlatform
{
	public enum Mode : int { LOOPING = 0, PINGPONG = 1, TELEPORT = 2 }

	public float					_progress = 0;
	public Mode						_mode = Mode.LOOPING;
	public bool						_stopAfterPath = false;

	private List<Vector3>			_controlPoints;
	private float[]					_controlPointTimes;
	private float					_totalTime = 0;
	private int						_index = 0;
	private int						_pingPongDirection = 1;
	public float					_speed = 1;
	public float					_loopTime = 0;
	private float					_time = 0;
	private Vector3					_startPos;
	private int						_startIndex;
	private float					_time2 = 0;
	private float					_startTime;
	public float					_slowDownTime = 0;


	// Sounds
	public AudioClip				_audioStart;
	public AudioClip				_audioStop;
	public AudioClip				_audioLoop;
	public float					_audioLoopPitch = 1;
	private AudioObject				_audioObjectStart;
	private AudioObject				_audioObjectLoop;

	protected Vector3				_newDeltaPos;

	private ParticleSystem			_particles;

	public override void Start()
	{
		Transform collider = transform.Find("_Collision");
		if(collider) {
			CollisionBehavior cb = transform.Find("_Collision").GetComponent<CollisionBehavior>();
			cb.RegisterListner(this);
			cb._categoryFlag = CollisionBehavior.Category.attach;
		}
		_particles = GetComponentInChildren<ParticleSystem>();

		_controlPoints = new List<Vector3>();
		_controlPoints.Add(transform.position);
		foreach(Transform t in transform) {
			if(t.gameObject.tag == "ControlPoint") {
				_controlPoints.Add(t.position);
			}
		}
		// The start is appended again to close the loop; because the first and last points
		// coincide, wrapping later resumes at index 1.
		if (_mode == Mode.LOOPING) 
			_controlPoints.Add(transform.position);

		if(_controlPoints.Count == 1) {
			Debug.LogError("MovingPlatform: No control points were found?");
		}

		_progress = Mathf.Clamp01(_progress);

		_deltaRotation = Quaternion.identity;
		_pingPongDirection = 1;
		_index = 1;

		_controlPointTimes = new float[_controlPoints.Count];
		_controlPointTimes[0] = 0;
		for(int iControlPoint = 1; iControlPoint < _controlPoints.Count; iControlPoint++)
		{
			// Cumulative arrival time at _speed units per second: points 0, 10 and 16 units along
			// a line with _speed 2 give 0, 5 and 8.
			_controlPointTimes[iControlPoint] = _controlPointTimes[iControlPoint - 1] + (_controlPoints[iControlPoint] - _controlPoints[iControlPoint - 1]).magnitude / _speed;
			_totalTime += _controlPointTimes[iControlPoint];
		}

		// A _progress of exactly 0 or 1 skips placement. In PINGPONG the first half is the outward
		// trip and the second the return: 0.25 becomes 0.5 moving forward, 0.75 becomes 0.5 moving
		// back.
		if(_progress > 0 && _progress < 1) {
			if(_mode == Mode.PINGPONG) {
				if(_progress < 0.5f)
				{
					_progress *= 2;
					_pingPongDirection = 1;
				}
				else
				{
					_progress = 1f - (_progress - 0.5f) * 2;
					_pingPongDirection = -1;
				}
			}

			float totalDistance = 0;
			Vector3 prev = transform.position;
			foreach(Vector3 v in _controlPoints) {
				totalDistance += (v - prev).magnitude;
				prev = v;
			}

			float distance = 0;
			prev = transform.position;
			float prevTime = 0;
			int subIndex = 0;
			for(int iControlPoint = 0; iControlPoint < _controlPoints.Count; iControlPoint++)
			{
				Vector3 v = _controlPoints[iControlPoint];
				float time = _controlPointTimes[iControlPoint];
				float dist = (v - prev).magnitude;
				// Finds the segment where accumulated distance reaches the wanted fraction and
				// interpolates _time2 within it. Example with times 0 and 5 over 10 units at
				// fraction 0.5: the first step has zero length, the second gives t 0.5, _time2 2.5
				// and _index 1.
				if(distance + dist >= _progress * totalDistance - float.Epsilon) {
					float t = (_progress * totalDistance - distance) / (dist + float.Epsilon);
					_time2 = prevTime * (1 - t) + time * t;
					if(_mode == Mode.LOOPING)
					{
						_index = subIndex;
						if(_index >= _controlPoints.Count)
							_index = 0;
					}
					else if(_mode == Mode.PINGPONG)
					{
						_index = subIndex + Mathf.Min(0, _pingPongDirection);
						if(_index >= _controlPoints.Count)
						{
							_index = _controlPoints.Count - 2;
							_pingPongDirection = -1;
						}
					} else if(_mode == Mode.TELEPORT)
					{
						_index = subIndex;
						if(_index >= _controlPoints.Count)
						{
							_index = _controlPoints.Count - 1;
						}
					}
					break;
				}
				subIndex++;
				distance += dist;
				prev = v;
				prevTime = time;
			}
		}
		_startPos = transform.position;
		_startIndex = _index;
		_startTime = _time2;
		_position = _newPosition = transform.position;
		_deltaPosition = _newDeltaPos = Vector3.zero;

		if(_audioLoop != null && _startActive) {
			_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioLoop, true, this.transform);
			_audioObjectLoop._source.pitch = _audioLoopPitch;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		AudioObject.Release(ref _audioObjectLoop);
		AudioObject.Release(ref _audioObjectStart);
	}

	public override void OnActivateEvent(EventAction ea)
	{
		SendMessage("TriggerEventConnections", ea);
		// An active PINGPONG platform reverses instead of stopping: stepping the index in the new
		// direction makes the point it came from the new target.
		if(_active && _mode == Mode.PINGPONG)
		{
			_pingPongDirection *= -1;
			_index += _pingPongDirection;
		}
		else
		{
			_active = !_active;
			if(_active)
			{
				if(_audioLoop != null && _audioObjectLoop == false)
				{
					_audioObjectLoop = MM.Get._audioManager.PlaySound(_audioLoop, true, this.transform);
					_audioObjectLoop._source.pitch = _audioLoopPitch;
				}
			}
		}
		if(_active == false)
		{
			if(_audioStop)
			{
				MM.Get._audioManager.PlaySound(_audioStop, false, this.transform);
			}
			AudioObject.Release(ref _audioObjectLoop);
		}
	}

	private Vector3 GetNextPosition(Vector3 currentPosition)
	{
		if(_time2 == 0 && _audioStart != null)
		{
			_audioObjectStart = MM.Get._audioManager.PlaySound(_audioStart, false, this.transform);
		}
		
		_time += PidTimer._deltaTime;
		// _time is real elapsed time used for the _loopTime reset; _time2 is path time and runs
		// backward when _pingPongDirection is -1.
		_time2 += PidTimer._deltaTime * _pingPongDirection;

		if(_time > _loopTime && _loopTime > 0)
		{
			_time -= _loopTime;
			_position = _newPosition = _startPos;
			_index = _startIndex;
			_time2 = _startTime;
			_newDeltaPos = Vector3.zero;
		}

		float distanceToMove = PidTimer._deltaTime * _speed;

		Vector3 nextPos = _controlPoints[_index];
		Vector3 mag = nextPos - currentPosition;

		if((_time2 > _controlPointTimes[_index] && _pingPongDirection > 0) ||
			(_time2 < _controlPointTimes[_index] && _pingPongDirection < 0))
		{
			distanceToMove -= mag.magnitude;
			if(_mode == Mode.LOOPING)
			{
				_index++;
				if(_index == _controlPoints.Count)
				{
					// Removes one loop duration from path time: with times 0, 5, 10, 15 and _time2
					// 15.2 it becomes 0.2 with _index 1.
					if(_time2 > _controlPointTimes[_index - 1])
						_time2 %= _controlPointTimes[_index - 1];
					else
						_time2 += _controlPointTimes[_index - 1];
					_index = 1;

					if(_stopAfterPath) 
					{
						_active = false;
						AudioObject.Release(ref _audioObjectLoop);
						SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Deactivate));
					}
				}
			}
			else if (_mode == Mode.PINGPONG)
			{
				_index += _pingPongDirection;
				if(_index == _controlPoints.Count) {
					_index--;
					_pingPongDirection = -1;
					if(_stopAfterPath)
					{
						_active = false;
						AudioObject.Release(ref _audioObjectLoop);
						SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Deactivate));
					
					}
				}
				else if(_index < 0) {
					_index ++;
					_pingPongDirection = 1;
					if(_stopAfterPath)
					{
						_active = false;
						AudioObject.Release(ref _audioObjectLoop);
						SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Deactivate));
					}
				}
			}
			else if (_mode == Mode.TELEPORT)
			{
				_index ++;
				if(_index == _controlPoints.Count)
				{
					// Setting _newPosition here makes Update commit the first point directly, so
					// the platform jumps rather than slides back, with no step reported.
					if(_particles) _particles.emissionRate = 0;
					_newDeltaPos = Vector3.zero;
					_newPosition = _controlPoints[0];
					_index = 1;
					_time2 = 0;

					if(_stopAfterPath) 
					{
						_active = false;
						AudioObject.Release(ref _audioObjectLoop);
						SendMessage("TriggerEventConnections", new EventAction(EventAction.EventActionType.Deactivate));
					}
				}
			}

			// Reaching a point restarts audio: the stop sound if the platform just deactivated,
			// the loop from its beginning, and the start sound if still moving.
			if(_audioStop != null && _active == false) 
			{
				AudioObject.Release(ref _audioObjectStart);
				MM.Get._audioManager.PlaySound(_audioStop, false, this.transform);
			}
			if(_audioObjectLoop != null)
			{
				_audioObjectLoop._source.time = 0;
			}
			if(_audioStart != null && _active == true)
			{
				_audioObjectStart = MM.Get._audioManager.PlaySound(_audioStart, false, this.transform);
			}
		}
	
		int index = _index;
		int prevIndex = _index - 1;
		// The segment's other end is the point before the target when moving forward, wrapping to
		// the last, or the point after it when moving back, wrapping to 0.
		if(_pingPongDirection > 0)
		{
			if(prevIndex < 0) {
				prevIndex = _controlPoints.Count - 1;
			}
		}
		else
		{
			prevIndex = index + 1;
			if(prevIndex >= _controlPoints.Count) {
				prevIndex = 0;
			}
		}

		float totalMovingTime = Mathf.Abs(_controlPointTimes[index] - _controlPointTimes[prevIndex]);
		float currentMovingTime = Mathf.Abs(_time2 - _controlPointTimes[prevIndex]);

		if(_slowDownTime > 0)
		{
			// Eases in over the first _slowDownTime seconds of the segment and out over the last;
			// mult stretches the curve so it still ends at the segment time. Example with a 4 s
			// segment and _slowDownTime 1: mult is 4/3, and elapsed 0.5, 1, 2 and 4 become about
			// 0.17, 0.67, 2 and 4.
			float mult = totalMovingTime / (totalMovingTime - _slowDownTime);
			if(currentMovingTime < _slowDownTime)
			{
				currentMovingTime = mult * 0.5f * currentMovingTime * currentMovingTime / _slowDownTime;
			} else if(currentMovingTime < totalMovingTime - _slowDownTime)
			{
				currentMovingTime = (currentMovingTime - _slowDownTime) * mult + _slowDownTime * mult * 0.5f;
			}
			else
			{
				float part = totalMovingTime - _slowDownTime;
				float part2 = (part - _slowDownTime) * mult + _slowDownTime * mult * 0.5f;
				float time = currentMovingTime - part;
				currentMovingTime = part2 + mult * time * (_slowDownTime - time * 0.5f) / _slowDownTime;
			}
		}

		// A zero-length segment counts as finished, which avoids dividing by zero.
		if(totalMovingTime > 0)
			currentMovingTime /= totalMovingTime;
		else
			currentMovingTime = 1;

		return Vector3.Lerp(_controlPoints[prevIndex], _controlPoints[index], currentMovingTime);
	}

	public override void Update()
	{
		if(PidTimer._isPaused)
			return;
		
		// While inactive no new step is computed, but the last step is still applied once through
		// _deltaPosition.
		if(!_active) {
			_newDeltaPos = Vector3.zero;
			_newPosition = _position + _deltaPosition;
			return;
		}

		base.Update();
		_newPosition = _position + _deltaPosition;
		Vector3 newPos = GetNextPosition(_newPosition);
		_newDeltaPos = newPos - _newPosition;
	}

	public override void LateUpdate()
	{
		if(PidTimer._isPaused)
			return;

		base.LateUpdate();
		transform.position = _position = _newPosition;
		_deltaPosition = _newDeltaPos;
	}
}
