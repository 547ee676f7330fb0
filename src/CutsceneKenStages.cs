/*
 * When a player touches the child "_Collision" object, runs a one-time cutscene. It disables that
 * player's input, cancels every gravity beam and grape, and waits until the player is on the
 * ground. It then revives all players, moves the others beside the interacting one and puts every
 * player under script control. After the prop falls over, the spotlight follows and the dialog
 * runs. When the dialog ends, chase music starts and each player is scripted to run to this
 * object's position.
 */
using UnityEngine;
using System.Collections;

public class CutsceneKenStages : PidBehaviour, ICollisionBehaviour, IInstanceReferencee
{
	public DialogController _dialog;
	public Animation _propAnimation;
	public KenSpotlight _spotLight;
	public AudioClip _chaseMusic;
	public AudioClip _chaseMusicLoop;
	public AudioClip _revealClip;
	public AudioClip _talkOneClip;
	public AudioClip _talkTwoClip;

	/// <summary>
	/// Set at the very start of Activate and checked first in OnTouch, so later touches, including
	/// those during the cutscene, never start a second coroutine.
	/// </summary>
	private bool _activated;
	private PlayerBase _interactingPlayer;

	public override void Start()
	{
		CollisionBehavior c = transform.Find("_Collision").GetComponent<CollisionBehavior>();
		c.RegisterListner(this);
	}

	public void PlayFirst()
	{
		MM.Get._audioManager.PlaySound(_talkOneClip, false, transform.position);
	}

	public void PlaySecond()
	{
		MM.Get._audioManager.PlaySound(_talkTwoClip, false, transform.position);
	}


	private IEnumerator Activate()
	{
		_activated = true;

		_interactingPlayer.GetInput().SetAllInputDisabled(true);
		foreach (GravityBeam gb in GravityBeam._ALL_BEAMS)
			gb.Cancel();
		foreach (GravityGrape gg in GravityGrape._ALL_GRAPES)
			gg.RemoveOverTime();

		while (!_interactingPlayer.IsOnGround())
			yield return 0;

		MM.Get._playerManager.ReviveAllPlayers();
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			if (pb != _interactingPlayer)
			{
				pb.CopyCollision(_interactingPlayer);
				// Each other player is placed 0.8 units to the world left of the interacting
				// player and given that player's facing direction.
				pb.SlowTeleport(_interactingPlayer.transform.position + Vector3.left * 0.8f, _interactingPlayer._dir, true);
			}
			pb._speed = Vector3.zero;
			pb.ControlClearQueue();
			pb.ControlStart(null);
		}

		_propAnimation.Play("KenPropFallOver");
		MM.Get._audioManager.PlaySound(_revealClip, false, transform.position);
		// The spotlight and dialog wait exactly the length of the "KenPropFallOver" clip.
		yield return new WaitForSeconds(_propAnimation["KenPropFallOver"].length);
		_spotLight.SetToFollow();
		_dialog.ActivateScene();

		while (_dialog.DialogActive)
			yield return 0;

		MM.Get._audioManager.PlayMusic(_chaseMusic, _chaseMusicLoop, 0, true);
		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers())
		{
			pb.ControlClearQueue();
			pb.ControlStart(null);
			pb.ControlRunTo(null, transform.position);
		}
	}

	#region ICollisionBehaviour Members

	public CollisionBehavior.Type _type
	{
		get { return CollisionBehavior.Type.noType; }
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if (_activated)
			return;

		if (icb._type == CollisionBehavior.Type.player)
		{
			_interactingPlayer = icb as PlayerBase;
			StartCoroutine(Activate());
		}
	}

	#endregion

	#region IInstanceReferencee Members

	public void ResolveReferences()
	{
		_dialog = ActivationControl.ResolveReference(_dialog);
		_propAnimation = ActivationControl.ResolveReference(_propAnimation);
		_spotLight = ActivationControl.ResolveReference(_spotLight);
	}

	#endregion
}
