using UnityEngine;
using System.Collections;

/// <summary>
/// Perform all actions for the elevator ride
/// </summary>
public class CutsceneRocket : InteractableObject, IInstanceReferencee
{
	/// <summary>
	/// Platform that references the door (so the platform moves with this object)
	/// </summary>
	public MovingPlatform _dynamicPlatform;
	/// <summary>
	/// For the door animation
	/// </summary>
	public Animation _animation;
	/// <summary>
	/// For the lights animation
	/// </summary>
	public Animation _lightsAnimation;
	/// <summary>
	/// Shake while elevator is in the air
	/// </summary>
	public CameraModifier _cameraShake;
	/// <summary>
	/// Audio for the take off
	/// </summary>
	public AudioClip _takeOffSound;

	// Is the elevator in the air - don't let them interact with it while it's flying
	private bool _hasLanded = false;
	private PlayerBase _interactingPlayer;
	
	public override void Start()
	{
		base.Start();

		_lightsAnimation["ElevatorLightsOff"].wrapMode = WrapMode.ClampForever;
		_lightsAnimation["ElevatorLightsOn"].wrapMode = WrapMode.ClampForever;

		// When all three entourage flags are set, the elevator starts landed and lit, with no
		// flight.
		if (MM.Get._gameState.GetFlag("entourage1") && MM.Get._gameState.GetFlag("entourage2") && MM.Get._gameState.GetFlag("entourage3"))
		{
			_lightsAnimation.Play("ElevatorLightsOn");
			_hasLanded = true;
		}
		else
		{
			_lightsAnimation.Play("ElevatorLightsOff");
		}
	}

	/// <summary>
	/// Elevator gets into the air
	/// </summary>
	public void BlastOff()
	{
		StartCoroutine(TakingOff());
	}

	/// <summary>
	/// Elevator is up in the air
	/// </summary>
	/// <returns></returns>
	private IEnumerator TakingOff()
	{
		MM.Get._audioManager.PlaySound(_takeOffSound, false, transform.position);

		// The flight lasts 32s until the shake and 20s more until landing; after each wait the
		// object is destroyed if no level is loaded.
		yield return new WaitForSeconds(32);
		if (!MM.Get.InLevel())
		{
			Destroy(gameObject);
			yield break;
		}

		_cameraShake.Trigger();

		yield return new WaitForSeconds(20);
		if (!MM.Get.InLevel())
		{
			Destroy(gameObject);
			yield break;
		}

		_lightsAnimation.Play("ElevatorLightsOn");
		_hasLanded = true;
	}

	/// <summary>
	/// The player is interacted with the elevator, start the doors opening and head into the next level
	/// </summary>
	/// <returns></returns>
	private IEnumerator Activate()
	{
		MM.Get._audioManager.TurnOffCategory(AudioType.Category.Music, 1.5f);

		// Unparenting keeps this object and its coroutine alive while the stage changes.
		transform.parent = null;

		while (!_interactingPlayer.IsOnGround())
			yield return 0;

		if (!MM.Get.InLevel())
		{
			Destroy(gameObject);
			yield break;
		}

		_interactingPlayer._speed = Vector3.zero;
		_interactingPlayer.ControlClearQueue();
		_interactingPlayer.ControlStart(null);

		_dynamicPlatform._active = true;
		_animation.Play("rocketHatchInside");

		// The stage change starts at 75% of the hatch animation, not at its end.
		while (_animation["rocketHatchInside"].normalizedTime < 0.75f)
			yield return 0;
		if (!MM.Get.InLevel())
		{
			Destroy(gameObject);
			yield break;
		}

		DoorVolume dVolume = GameObject.Find("DoorEnd").GetComponent<DoorVolume>();
		MM.Get._gameManager.TransitionStage(dVolume._loadLevelName, dVolume._loadLevelEntryPointName);

		// After the load, the next level's rocketEntourage hatch is played backward from its end.
		while (MM.Get._gameManager.IsLoadingALevel)
		{
			yield return 0;
		}

		if (!MM.Get.InLevel())
		{
			Destroy(gameObject);
			yield break;
		}

		Animation anim = GameObject.Find("rocketEntourage").animation;
		anim.Play("rocketHatch");
		anim["rocketHatch"].normalizedTime = 1;
		anim["rocketHatch"].speed = -1;
		Destroy(gameObject);
		Destroy(_animation.gameObject);
	}

	public override void Update()
	{
		// The base update, and with it interaction, runs only after landing and never while
		// paused.
		if (PidTimer._isPaused || !_hasLanded)
			return;

		base.Update();
	}

	public override bool Interact(PlayerBase p)
	{
		// There is no guard against a second interaction starting another Activate.
		_interactingPlayer = p;
		StartCoroutine(Activate());

		return true;
	}

	#region IInstanceReferencee members

	public void ResolveReferences()
	{
		_dynamicPlatform = ActivationControl.ResolveReference(_dynamicPlatform);
		_animation = ActivationControl.ResolveReference(_animation);
		_lightsAnimation = ActivationControl.ResolveReference(_lightsAnimation);
		_cameraShake = ActivationControl.ResolveReference(_cameraShake);
	}

	#endregion
}
