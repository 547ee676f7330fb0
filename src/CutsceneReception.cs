using UnityEngine;
using System.Collections;

/// <summary>
/// Perform all the actions needed to make the scene collapse after the player goes through to the second door.
/// </summary>
public class CutsceneReception : MonoBehaviour, ICollisionBehaviour, IInstanceReferencee
{
	/// <summary>
	/// Camera that shakes
	/// </summary>
	public CameraModifier _exterior;
	/// <summary>
	/// First shake trigger, plays the boards creaking sound
	/// </summary>
	public GameObject _shake1;
	/// <summary>
	/// Second shake trigger, activates the main actions
	/// </summary>
	public GameObject _shake2;
	/// <summary>
	/// Shake during the fall
	/// </summary>
	public GameObject _shake3;
	/// <summary>
	/// Particle effects
	/// </summary>
	public GameObject[] _effects;
	/// <summary>
	/// Time to interpolate the camera filters
	/// </summary>
	public float _camInterpolationTime = 2;

	// Post process filters
	public Color32 _startFogColor = new Color32(0, 0, 8, 255);
	/// <summary>
	/// Target filter values reached over _camInterpolationTime seconds in PostProcess.
	/// </summary>
	public Color32 _endFogColor = new Color32(126, 116, 82, 179);
	public float _startZ = -13;
	public float _endZ = 16.8f;
	public float _blurStartZ = 33;
	public float _blurEndZ = -18f;
	public int _blurIterations = 6;
	public float _blurSpread = 2;

	/// <summary>
	/// Main play speed of the player
	/// </summary>
	public float _playerStartSpeed = 5;
	/// <summary>
	/// Gravity
	/// </summary>
	public float _playerAccelaration = 8;
	/// <summary>
	/// Shake the floor
	/// </summary>
	public AudioClip _boardsCreakingSound;
	/// <summary>
	/// Break the floor
	/// </summary>
	public AudioClip _breakSound;
	/// <summary>
	/// Falling animation for the PlayerBase
	/// </summary>
	public AnimationClip _fallingClip;

	// Physics on the set pieces
	private Rigidbody[] _bodies;
	// Shake triggers toggles
	private bool _triggered = false;
	private bool _triggeredSecond = false;
	private Animation _animation;
	private PlayerBase _interactingPlayer;
	private float _shakeDelay;
	// Shake during the fall
	private CameraModifier _shakeDuringFall;

	/// <summary>
	/// Runs before Start, so effects are hidden and pieces sleep before the player can reach a
	/// trigger.
	/// </summary>
	private void Awake()
	{
		// Deactivate all particle effects
		foreach (GameObject go in _effects)
			go.active = false;

		// Slow down the entire animation, to compensate for the shudder during the free fall.
		base.animation[base.animation.clip.name].speed = 0.8f;

		// Put all set pieces to sleep
		_bodies = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rb in _bodies)
		{
			// Bodies on the CollisionBehaviour layer are left awake and are also skipped when the
			// collapse applies force.
			if (rb.gameObject.layer != LayerMask.NameToLayer("CollisionBehaviour"))
				rb.Sleep();
		}
	}

	private void Start()
	{
		// Both triggers report here; OnTouch tells them apart by their _id.
		_shake1.GetComponent<CollisionBehavior>().RegisterListner(this);
		_shake2.GetComponent<CollisionBehavior>().RegisterListner(this);

		_shakeDuringFall = _shake3.GetComponent<CameraModifier>();
	}

	/// <summary>
	/// Set up the player to participate in the entire scene
	/// </summary>
	/// <param name="pb"></param>
	private void TriggerScene(PlayerBase pb)
	{
		_interactingPlayer = pb;
		_interactingPlayer._speed = Vector3.zero;
		_interactingPlayer._collide = false;
		_interactingPlayer.ControlClearQueue();
		_interactingPlayer.ControlStart(null);
		// The collapse begins only when the control queue reaches this event, after the player's
		// speed is zeroed and control taken.
		_interactingPlayer.ControlEnqueue(new ActionEvent(OnCollapse));
		// The camera follows the player who set the scene off.
		MM.Get._playerManager._cameraController = pb._playerNum;

		if (MM.Get._gameManager.IsCoop())
		{
			foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
			{
				if (player != _interactingPlayer)
				{
					player.ControlClearQueue();
					player.ControlStart(null);
					// Other coop players are folded and held, so only the interacting player
					// falls.
					player._fold.Fold();
				}
			}
		}
	}

	private void OnCollapse()
	{
		StartCoroutine(CollapseAnimation());
	}

	/// <summary>
	/// Object that changes the fog and depth of field filters
	/// </summary>
	/// <param name="time"></param>
	/// <returns></returns>
	private IEnumerator PostProcess(float time)
	{
		// The filters are attached to the camera, need to get the reference
		Transform cam = MM.Get._cameraManager.GetMainCamera().transform;
		WorldPlaneFog wpf = cam.GetComponentInChildren<WorldPlaneFog>();
		PidDOF dof = cam.GetComponentInChildren<PidDOF>();

		// Store originial values
		Color32 startFogColor = wpf._startFogColor;
		Color32 endFogColor = wpf._endFogColor;
		float startZ = wpf._startZ;
		float endZ = wpf._endZ;
		float blurStartZ = wpf._blurStartZ;
		float blurEndZ = wpf._blurEndZ;
		float blurSpread = dof._blurSpread;

		// Interpolate between the physical state, and our target values
		float timer = 0;
		// The divisor makes timer go 0 to 1 over time seconds; a time of 0 gives infinity, clamped
		// to 1, so the targets are applied in one frame.
		while (timer < 1)
		{
			timer = Mathf.Min(timer + PidTimer._deltaTime / time, 1);
			wpf._startFogColor = Color32.Lerp(startFogColor, _startFogColor, timer);
			wpf._endFogColor = Color32.Lerp(endFogColor, _endFogColor, timer);
			wpf._startZ = Mathf.Lerp(startZ, _startZ, timer);
			wpf._endZ = Mathf.Lerp(endZ, _endZ, timer);
			wpf._blurStartZ = Mathf.Lerp(blurStartZ, _blurStartZ, timer);
			wpf._blurEndZ = Mathf.Lerp(blurEndZ, _blurEndZ, timer);
			dof._blurSpread = Mathf.Lerp(blurSpread, _blurSpread, timer);

			yield return 0;
		}
	}

	/// <summary>
	/// Main animation. Sets all the physics and effects off and falls at the end.
	/// </summary>
	/// <returns></returns>
	private IEnumerator CollapseAnimation()
	{
		// deactivate old camera shake
		_exterior.Deactivate();
		// start camera effects
		StartCoroutine(PostProcess(_camInterpolationTime));

		// sandbox settings for physics
		float fTime = Time.fixedDeltaTime;
		// A 0.0025s physics step for the falling pieces; the old value is restored only after the
		// fall loop, so leaving early keeps the small step.
		Time.fixedDeltaTime = 0.0025f;

		// make all level pieces fall with force
		foreach (Rigidbody rb in _bodies)
		{
			if (rb.gameObject.layer != LayerMask.NameToLayer("CollisionBehaviour"))
			{
				rb.WakeUp();
				// A downward impulse at the body's x and y with z 0, plus random torque, makes
				// each piece tumble differently.
				rb.AddForceAtPosition(Vector3.down * Random.Range(1.5f, 7.5f), new Vector3(rb.position.x, rb.position.y, 0), ForceMode.Impulse);
				rb.AddTorque(Random.Range(3f, 10f), Random.Range(0f, 3f), Random.Range(0f, 2f));
			}
		}

		// Turn on particle effects
		foreach (GameObject go in _effects)
			go.active = true;

		// Start the boards breaking/falling animation
		base.animation.Play();

		// Inject falling animation to player
		_interactingPlayer._animation.AddClip(_fallingClip, "falling2Reception");
		AnimationState state = _interactingPlayer._animation["falling2Reception"];
		// The clip is added each time the scene runs; its length bounds the fall below.
		state.wrapMode = WrapMode.Default;
		_interactingPlayer.CrossFadeAnim("falling2Reception");

		// Play the breaking sound
		MM.Get._audioManager.PlaySound(_breakSound, false, _interactingPlayer.transform);
		// Turn off the level music
		MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music);

		// Animation of the fall
		float timer = 0;
		float y = 0;
		bool startShake = false;
		Vector3 start = _interactingPlayer._newPosition;
		// The fall ends at 75% of the clip length and the level changes then.
		while (timer < state.length * 0.75f)
		{
			timer = Mathf.Min(timer + PidTimer._deltaTime, state.length);

			// The fall shake waits as long as the second trigger's own shake lasts, so the two do
			// not overlap.
			if (!startShake && timer > _shakeDelay)
			{
				_shakeDuringFall.Trigger();
				startShake = true;
			}

			// Fall speed is at least _playerStartSpeed and grows with time; with defaults 5 and 8,
			// acceleration takes over after 0.625s. The offset is scaled by 1.5.
			y -= PidTimer._deltaTime * Mathf.Max(_playerStartSpeed, timer * _playerAccelaration);
			_interactingPlayer._newPosition = start + new Vector3(0, y, 0) * 1.5f;

			yield return 0;
		}

		// Level transition 
		DoorVolume dVolume = GameObject.Find("DoorEnd").GetComponent<DoorVolume>();
		MM.Get._gameManager.TransitionStage(dVolume._loadLevelName, dVolume._loadLevelEntryPointName);

		// revert physics setting
		Time.fixedDeltaTime = fTime;
	}

	#region ICollisionBehaviour members

	public CollisionBehavior.Type _type
	{
		get { return CollisionBehavior.Type.noType; }
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if (icb._type != CollisionBehavior.Type.player || icb as PlayerBase == null)
			return;

		// A trigger with an empty _id counts as the first shake; any other _id shares the second
		// flag, but only "Second" starts the scene.
		if (args._myCollisionBehavior._id == string.Empty)
		{
			if (_triggered)
				return;
			_triggered = true;
		}
		else
		{
			if (_triggeredSecond)
				return;
			_triggeredSecond = true;
		}

		// Start a quick camera shake
		args._myCollisionBehavior.transform.GetComponent<CameraModifier>().Trigger();

		// The second shake trigger activate the scene
		if (args._myCollisionBehavior._id == "Second")
		{
			// Stored before TriggerScene so CollapseAnimation can delay the fall shake.
			_shakeDelay = args._myCollisionBehavior.transform.GetComponent<CameraModifier>()._cameraMutatorTimed._duration;
			TriggerScene(icb as PlayerBase);
		}
		else // play the boards creaking sound for the first shake
		{
			MM.Get._audioManager.PlaySound(_boardsCreakingSound, false, args._myCollisionBehavior.transform.position);
		}
	}

	#endregion

	#region IInstanceReferencee members

	public void ResolveReferences()
	{
		_exterior = ActivationControl.ResolveReference(_exterior);
		_shake1 = ActivationControl.ResolveReference(_shake1);
		_shake2 = ActivationControl.ResolveReference(_shake2);
		_shake3 = ActivationControl.ResolveReference(_shake3);
	}

	#endregion
}
