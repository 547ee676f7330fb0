using UnityEngine;
using System.Collections;

/// <summary>
/// Moves camera when the player gets off the boat, dealing with gravity flips
/// </summary>
public class CutsceneYellowGrounds : PidBehaviour
{
	public CameraModifier _shake;
	public AudioClip _turnSound;

	private bool _turn;
	private Transform _player;

	public override void Start()
	{
		if (MM.Get._gameState.GetFlag("yellowgrounds_fall_played"))
		{
			Destroy(gameObject);
			return;
		}

		MM.Get._gameState.SetFlag("yellowgrounds_fall_played", true);

		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			if (_player == null)
			{
				_player = pb.transform;
				MM.Get._audioManager.PlaySound(_turnSound, false, _player);
			}
			pb.GetInput().SetAllInputDisabled(true);
		}

		StartCoroutine(TurnCamera());
	}

	/// <summary>
	/// Eases out. A value of 0.5 gives sin(π/4), about 0.707 of the way from start to end.
	/// </summary>
	public float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}

	public override void Update()
	{
		if (PidTimer._isPaused || _turn)
			return;

		if (Physics.Linecast(_player.position, _player.position - Vector3.up * 27, Masks.Get("Collidable")))
			_turn = true;
	}

	private IEnumerator TurnCamera()
	{
		Transform cam = MM.Get._cameraManager.GetCurrentCamera().transform;
		CameraBase cb = cam.GetComponent<CameraBase>();

		float timer = 0;
		Vector3 endRot = cam.eulerAngles;

		// While detached, the background is placed each frame at _backgroundDistance in front of
		// the camera.
		cb._background.parent = null;

		while (!_turn)
		{
			cam.eulerAngles = endRot + Vector3.forward * 180;
			yield return 0;
		}

		timer = 0;
		while (timer < 1)
		{
			// Half the delta per frame, so the roll back takes two seconds of PidTimer time.
			timer = Mathf.Min(timer + PidTimer._deltaTime * 0.5f, 1);
			cam.eulerAngles = Vector3.Lerp(endRot + Vector3.forward * 180, endRot, timer);
			cb._background.position = cam.position + cam.forward * cb._backgroundDistance;
			yield return 0;
		}

		cb._background.parent = cam;
		cb._background.localPosition = Vector3.forward * cb._backgroundDistance;

		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
			pb.GetInput().SetAllInputDisabled(false);

		_shake.Trigger();
	}
}
