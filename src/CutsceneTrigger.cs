using UnityEngine;
using System.Collections;

/// <summary>
/// Sets the player to play a series of animations on 'Idle'
/// </summary>
public class CutsceneTrigger : CollisionBehavior, ICollisionBehaviour
{
	[System.Serializable]
	/// <summary>
	/// Layout for the awesome animations the player or entourages play
	/// </summary>
	public class SceneAnimation
	{
		/// <summary>
		/// The clip to play
		/// </summary>
		public string _clipName;
		/// <summary>
		/// Should this clip length be determined by this class or the clip itself?
		/// </summary>
		public int _loopTime;
		/// <summary>
		/// The animation that goes along with the PlayerBase animation
		/// </summary>
		public Animation _reactionAnimation;
		/// <summary>
		/// The clip to play that goes along with the PlayerBase animation
		/// </summary>
		public string _reactionName;
	}

	/// <summary>
	/// The series of animations to play out
	/// </summary>
	public SceneAnimation[] _animations;
	private int _current;
	private bool _executed;
	private PlayerBase _interactingPlayer;

	public override void Start()
	{
		RegisterListner(this);
	}

	/// <summary>
	/// Start animating the player
	/// </summary>
	private void Animate()
	{
		StartCoroutine(AnimationExecution());
	}

	/// <summary>
	/// Start count for each animation and check if the animation should cut short for the next one
	/// </summary>
	/// <returns></returns>
	public IEnumerator AnimationExecution()
	{
		float timer = 0;
		SetAnimation();
		// With _loopTime 0 the clip plays once for its length; with a positive value it loops for
		// _loopTime seconds, is wrapped back into its cycle, then plays one more full length
		// before moving on.
		bool hasLooped = _animations[_current]._loopTime == 0;
		// An empty _animations array fails in SetAnimation before this loop runs.
		while (_current < _animations.Length)
		{
			timer += PidTimer._deltaTime;

			// If there's nothing to interrupt with, kill it after the duration
			if (_animations[_current]._loopTime == 0 && timer > _interactingPlayer._animation[_animations[_current]._clipName].length)
			{
				_current++;
				if (_current < _animations.Length)
				{
					SetAnimation();
					hasLooped = _animations[_current]._loopTime == 0;
					timer = 0;
				}
			}
			else if (_animations[_current]._loopTime > 0) // Determine looping
			{
				if (hasLooped && timer > _interactingPlayer._animation[_animations[_current]._clipName].length)
				{
					_current++;
					if (_current < _animations.Length)
					{
						SetAnimation();
						hasLooped = _animations[_current]._loopTime == 0;
						timer = 0;
					}
				}
				else if (!hasLooped && timer > _animations[_current]._loopTime)
				{
					// The modulo wraps the looped time into one cycle so the last pass ends at the
					// clip's end.
					_interactingPlayer._animation[_animations[_current]._clipName].time %= _interactingPlayer._animation[_animations[_current]._clipName].length;
					hasLooped = true;
					timer = 0;
				}
			}

			yield return 0;
		}

		// Ends the scripted control and turns collision back on.
		_interactingPlayer.ControlClearQueue();
		_interactingPlayer.ControlEnd(null);
		_interactingPlayer._collide = true;
		_interactingPlayer = null;
	}

	private void SetAnimation()
	{
		string s = _animations[_current]._clipName;
		if (_animations[_current]._loopTime > 0)
		{
			_interactingPlayer._animation[s].wrapMode = WrapMode.Loop;
		}
		else
		{
			_interactingPlayer._animation[s].wrapMode = WrapMode.Default;
		}

		_interactingPlayer.CrossFadeAnim(s);

		if (_animations[_current]._reactionAnimation != null)
			_animations[_current]._reactionAnimation.CrossFade(_animations[_current]._reactionName, 0.1f);
	}

	#region ICollisionBehaviour members

	public CollisionBehavior.Type _type
	{
		get { return CollisionBehavior.Type.noType; }
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if (_executed)
			return;

		// Walks the player to the trigger's position, turns it halfway, idles 0.25s, then starts the
		// sequence from the queue.
		if (icb is PlayerBase)
		{
			_interactingPlayer = icb as PlayerBase;
			_interactingPlayer.ControlClearQueue();
			_interactingPlayer.ControlStart(null);
			_interactingPlayer.ControlRunTo(null, transform.position);
			_interactingPlayer.ControlEnqueue(new ActionEvent(() => { _interactingPlayer.TurnToDirection(0.5f); return; }));
			_interactingPlayer.ControlIdle(null, 0.25f);
			_interactingPlayer.ControlEnqueue(new ActionEvent(Animate));
			// Set only for a PlayerBase, so other colliders do not use up the single run.
			_executed = true;
		}
	}

	#endregion
}
