/*
 * Records quantized movement input as a run-length list of ControlState entries and replays it in
 * a loop. During capture each update samples both axes and closes the previous run when the state
 * changes; StopCapturing appends the last run and shares the list through _recordedList. Otherwise
 * update walks the list frame by frame, and the Get methods read the current and previous states.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CaptureInput : InputLayout {

	[System.Serializable]
	public class ControlState {
		public float[]	axes;
		public bool[]	buttons;
		public int 		frames;

		public ControlState() {
			axes = new float[2];
			buttons = new bool[4];
			frames = 0;

			for(int i = 0; i < 4; i++)
				buttons[i] = false;

			for(int i = 0; i < 2; i++)
				axes[i] = 0;
		}

		/// <summary>
		/// Compares axes and buttons exactly and ignores frames, so runs with equal input but
		/// different lengths match.
		/// </summary>
		public bool cmpr(ControlState state) {
			for(int i = 0; i < 2; i++) {
				if (axes[i] != state.axes[i]) return false;
			}

			for(int i = 0; i < 4; i++) {
				if (buttons[i] != state.buttons[i]) return false;
			}

			return true;
		}
	}

	public static List<CaptureInput.EnemyKeyFrame>		_keyFrames;
	public static List<ControlState> 					_recordedList;

	private List<ControlState> _list;
	private bool _capturing;
	private ControlState _currentState;
	private ControlState _lastControlState;
	private int _frames;
	private int _index;

	[System.Serializable]
	public class EnemyKeyFrame {	
		public float time;
		public Vector3 pos;
		public Vector3 speed;
	}

	public CaptureInput(List<ControlState> list) {
		_list = list;
		_currentState = new ControlState();
		_lastControlState = new ControlState();
	}

	public void StartCapturing() {
		if(_list == null)
			_list = new List<ControlState>();
		else
			_list.Clear();

		_lastControlState = new ControlState();
		_currentState = new ControlState();
		_frames = 0;
		_index = 0;
		_capturing = true;
	}

	public void StopCapturing() {
		_currentState.frames = _frames;
		_list.Add(_currentState);
		_recordedList = _list;
		_capturing = false;
		_frames = 0;
		_index = 0;
	}

	public bool isCapturing() {
		return _capturing;
	}

	public Vector3 GetDirection() {
		Vector3 dir = new Vector3();
		dir.x = _currentState.axes[(int)Axis.HORIZONTAL];
		dir.y = _currentState.axes[(int)Axis.VERTICAL];
		dir.z = 0;
		return dir;
	}

	public bool update(float t, float dt) {
		_lastControlState = _currentState;
		if(_capturing) {
			_currentState = new ControlState();

			float hor = PidDebug.GetAxis(_axes[Axis.HORIZONTAL]);
			// Snaps to -1, 0 or 1 with a 0.3 dead zone: 0.2 becomes 0 and -0.7 becomes -1. Buttons
			// are not sampled here, so they keep the false set by the constructor.
			if(Mathf.Abs(hor) > 0.3f) hor = Mathf.Sign(hor);
			else hor = 0;
			_currentState.axes[(int)Axis.HORIZONTAL] = hor;

			float ver = PidDebug.GetAxis(_axes[Axis.VERTICAL]);
			if(Mathf.Abs(ver) > 0.3f) ver = Mathf.Sign(ver);
			else ver = 0;
			_currentState.axes[(int)Axis.VERTICAL] = ver;

			if(!_lastControlState.cmpr(_currentState)) {
				// On the very first sampled frame both _frames and the list are empty, so the
				// default state is not stored as a run. frames is set after Add yet still reaches
				// the list, which holds the same object.
				if(_frames > 0 || _list.Count > 0) {
					_list.Add(_lastControlState);
					_lastControlState.frames = _frames;
					_frames = 0;
				}
			}
			_frames++;
		} else {
			if(_list == null)
				return false;

			if(_list.Count == 0)
				return false;

			_currentState = _list[_index];
			_frames++;
			// Example: runs A(3) and B(2) give A for three calls and B for two; the fifth call
			// wraps _index to 0 and returns true to mark a finished pass.
			if(_frames >= _currentState.frames) {
				_index++;
				_frames = 0;
				if(_index >= _list.Count) {
					_index = 0;
					return true;
				}
			}
		}
		return false;
	}

	public float GetAxis(Axis axis) {
		return _currentState.axes[(int) axis];
	}

	public bool GetButton(Button button) {
		return _currentState.buttons[(int)button];
	}

	public bool GetButtonDown(Button button) {
		return _currentState.buttons[(int)button] && !_lastControlState.buttons[(int)button];
	}

	public bool GetButtonUp(Button button) {
		return !_currentState.buttons[(int)button] && _lastControlState.buttons[(int)button];
	}
}
