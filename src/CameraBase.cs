using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game camera. It registers itself with the CameraManager, and each frame it follows the
/// camera-controlling player, applies the active mutators in order of priority, smooths the
/// result and places itself and its Camera by it. CameraManager renders it from its GUI hook.
/// </summary>
public class CameraBase : MonoBehaviour, ICameraBase
{
	/// <summary>
	/// Drawn over the whole rendered view by CameraManager.
	/// </summary>
	public Texture2D _vignette;

	/// <summary>
	/// A plane kept _backgroundDistance in front of the camera, as its child.
	/// </summary>
	public Transform _background;
	public float _backgroundDistance;

	/// <summary>
	/// The distance of the camera from the tracked point along its view axis.
	/// </summary>
	public float _trackDistance = 24f;

	public CameraEffectTrackPlayer _cameraEffectTrackPlayer = new CameraEffectTrackPlayer();
	public CameraEffectTrackSmoother _cameraEffectTrackSmoother = new CameraEffectTrackSmoother(new Vector3(2f, 2f, 2f), new Vector3(0.1f, 0.1f, 0.1f), new Vector3(0.3f, 0.3f, 0.3f), new Vector3(0.05f, 0.05f, 0.05f));

	/// <summary>
	/// The point the camera looked at in its last update.
	/// </summary>
	public Vector3 LastTrackPosition { get; private set; }

	List<CameraMutatorStatic> _mutators = new List<CameraMutatorStatic>();
	CameraSettings _settings = new CameraSettings();
	float _fovX;
	float _aspect;
	bool _enabled = true;
	bool _snap = true;

	void Awake()
	{
		// The camera is rendered by RenderCamera only, not by the engine's own pass.
		camera.enabled = false;
		_aspect = camera.aspect;
		_fovX = 2f * Mathf.Atan(Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * _aspect) * Mathf.Rad2Deg;
		LastTrackPosition = transform.position + transform.forward * _trackDistance;
		if (_background != null)
		{
			_background.parent = transform;
			_background.localPosition = Vector3.forward * _backgroundDistance;
		}
		MM.Get._cameraManager.SetActiveCamera(this);
	}

	void LateUpdate()
	{
		if (!_enabled || PidTimer._isPaused)
		{
			return;
		}
		float dt = PidTimer._deltaTime;
		// On a snap the trackers start over and get an infinite dt, so the view jumps to the
		// player instead of moving there.
		float trackDt = dt;
		if (_snap)
		{
			_snap = false;
			_cameraEffectTrackPlayer.Attach();
			_cameraEffectTrackSmoother.Attach();
			trackDt = float.PositiveInfinity;
		}
		_settings.TrackLocation = LastTrackPosition;
		_settings.TrackedSpeed = Vector3.zero;
		_settings.TrackDistance = _trackDistance;
		_settings.FovX = _fovX;
		_settings.Aspect = _aspect;
		_settings.Rotation = Quaternion.identity;

		_cameraEffectTrackPlayer.UpdateModifier(trackDt);
		_cameraEffectTrackPlayer.ApplyModifier(_settings, 1f);
		// A copy, because a mutator that has faded out is dropped from the list.
		foreach (CameraMutatorStatic mutator in _mutators.ToArray())
		{
			if (mutator.UpdateMutator(dt))
			{
				mutator._effect.ApplyModifier(_settings, mutator._lerpFactor);
			}
			else
			{
				_mutators.Remove(mutator);
				mutator._effect.Detach();
			}
		}
		// The smoother comes last, so it smooths whatever the mutators did.
		_cameraEffectTrackSmoother.UpdateModifier(trackDt);
		_cameraEffectTrackSmoother.ApplyModifier(_settings, 1f);

		LastTrackPosition = _settings.TrackLocation;
		transform.rotation = _settings.Rotation;
		transform.position = _settings.TrackLocation - _settings.Rotation * Vector3.forward * _settings.TrackDistance;
		camera.aspect = _settings.Aspect;
		// The Camera takes the vertical field of view.
		camera.fieldOfView = 2f * Mathf.Atan(Mathf.Tan(_settings.FovX * 0.5f * Mathf.Deg2Rad) / _settings.Aspect) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Puts a mutator's effect on this camera, after those of lower or equal priority. A mutator
	/// that is already on it keeps its strength and has its effect attached anew.
	/// </summary>
	public void AddMutator(CameraMutatorStatic mutator)
	{
		if (_mutators.Contains(mutator))
		{
			mutator._effect.Detach();
		}
		else
		{
			mutator._lerpFactor = 0f;
			int i = 0;
			while (i < _mutators.Count && _mutators[i]._priority <= mutator._priority)
			{
				i++;
			}
			_mutators.Insert(i, mutator);
		}
		mutator._effect.Attach();
	}

	/// <summary>
	/// Renders the view; false when the camera is switched off and nothing was rendered.
	/// </summary>
	public bool RenderCamera()
	{
		if (!_enabled)
		{
			return false;
		}
		camera.Render();
		return true;
	}

	/// <summary>
	/// Switches rendering and updating off and on (off during level changes). Switched on, the
	/// camera snaps to the player, as a level is entered.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		_enabled = enabled;
		_snap = enabled;
	}

	/// <summary>
	/// The track effect looks up the camera-controlling player each frame and pans to a new one by
	/// itself, so nothing else has to change here.
	/// </summary>
	public void OnCameraControllerChanged()
	{
	}

	/// <summary>
	/// Whether the world point is in the view.
	/// </summary>
	public bool CheckPointVisible(Vector3 point)
	{
		Vector3 v = camera.WorldToViewportPoint(point);
		return v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
	}

	/// <summary>
	/// The part of the plane of the tracked point that is in view, in world units (yMax is its top
	/// edge).
	/// </summary>
	public Rect GetVisibleRect()
	{
		float distance = Vector3.Dot(LastTrackPosition - transform.position, transform.forward);
		Vector3 a = camera.ViewportToWorldPoint(new Vector3(0f, 0f, distance));
		Vector3 b = camera.ViewportToWorldPoint(new Vector3(1f, 1f, distance));
		float xMin = Mathf.Min(a.x, b.x);
		float yMin = Mathf.Min(a.y, b.y);
		return new Rect(xMin, yMin, Mathf.Max(a.x, b.x) - xMin, Mathf.Max(a.y, b.y) - yMin);
	}

	/// <summary>
	/// Adds the black-hole image effect with the shader to this camera.
	/// </summary>
	public PidBlackHole AttachBlackHoleShader(Shader shader)
	{
		PidBlackHole blackHole = gameObject.AddComponent<PidBlackHole>();
		blackHole._shader = shader;
		return blackHole;
	}
}
