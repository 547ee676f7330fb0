using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scripted conversation between the Actors in _npcs and the players. The script is JSON, as TutorialController's:
/// a "script" array of nodes said or done in order. {"npc": 0, "text": "key"} has _npcs[0] say the Dialog text of
/// the key, {"player": 1, "text": "key"} has player 1 say it, and {"object": 1, "call": "DialogEnd"} sends the message
/// to _objects[1]. A conversation starts from a scene (ActivateScene), from a player (Interact), or when a player
/// touches the "_Collision" child while the trigger is active (_active, as the scene sets it; ActivateObject) and the
/// component enabled. While it runs the players are held where they stand (those whose Actor locks them); INTERACT or
/// JUMP shows a line whole, then goes on to the next.
/// </summary>
public class DialogController : MonoBehaviour, ICollisionBehaviour
{
	/// <summary>
	/// A line that has been shown whole stays this long past its reveal time, unless it must be skipped.
	/// </summary>
	private const float LINE_TIME = 2.0f;

	private const string BoxOpenSound = "Sounds/GUI/dialog_open_GUI";
	private const string BoxCloseSound = "Sounds/GUI/dialog_close_GUI";
	private const string BoxResizeSound = "Sounds/GUI/dialog_resize_GUI";

	public Actor[] _npcs;
	public GameObject[] _objects;
	/// <summary>
	/// Each line waits for a button press once it is shown whole.
	/// </summary>
	public bool _requireSkip;
	public TextAsset _script;

	[HideInInspector]
	public bool DialogActive;
	/// <summary>
	/// The last conversation was cancelled by the player who started it.
	/// </summary>
	[HideInInspector]
	public bool WasAborted;

	/// <summary>
	/// A player touching the trigger starts the conversation (ActivateObject and DeactivateObject switch this), while
	/// the component is enabled.
	/// </summary>
	public bool _active;
	private PlayerBase _interactingPlayer;
	private List<PlayerBase> _players = new List<PlayerBase>();
	private int _playersWalking;

	public CollisionBehavior.Type _type { get { return CollisionBehavior.Type.noType; } }

	void Start()
	{
		SetupNPCs();

		Transform col = transform.Find("_Collision");
		if (col)
		{
			col.GetComponent<CollisionBehavior>().RegisterListner(this);
		}
	}

	/// <summary>
	/// Binds the NPCs to this conversation, after _npcs has changed.
	/// </summary>
	public void SetupNPCs()
	{
		foreach (Actor npc in _npcs)
		{
			Bind(npc);
		}
	}

	/// <summary>
	/// Lets a player start the conversation by touching the trigger.
	/// </summary>
	public void ActivateObject()
	{
		_active = true;
	}

	public void DeactivateObject()
	{
		_active = false;
	}

	/// <summary>
	/// Starts the conversation now, with every player held where they stand.
	/// </summary>
	public void ActivateScene()
	{
		if (DialogActive)
		{
			return;
		}
		Begin(null);
		StartCoroutine(Conversation());
	}

	/// <summary>
	/// Starts the conversation with the player: the player walks to target 0 and turns to the first NPC, and the
	/// other player is moved to target 1, facing along it.
	/// </summary>
	public void Interact(PlayerBase player)
	{
		if (DialogActive)
		{
			return;
		}
		Begin(player);

		_playersWalking = 0;
		foreach (PlayerBase p in _players)
		{
			if (!p.GetComponent<Actor>()._lockPlayer)
			{
				continue;
			}
			if (p == player)
			{
				++_playersWalking;
				p.ControlRunTo(null, GetTargetTransform(0).position);
				p.ControlSetCallback(null, delegate() { --_playersWalking; p.TurnTowards(_npcs[0].transform); });
			}
			else
			{
				p.SlowTeleport(GetTargetTransform(1).position, GetTargetTransform(1).right.x);
			}
		}
		StartCoroutine(Conversation());
	}

	/// <summary>
	/// Where the player who starts the conversation (0) or the other player (1) stands during it: the child
	/// "PlayerTargetPosition0" or "PlayerTargetPosition1".
	/// </summary>
	public Transform GetTargetTransform(int index)
	{
		return transform.Find("PlayerTargetPosition" + index);
	}

	public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
	{
		if (enabled && _active && args._collisionType == CollisionBehavior.CollisionType.enter && icb._type == CollisionBehavior.Type.player)
		{
			Interact(icb as PlayerBase);
		}
	}

	private void Begin(PlayerBase player)
	{
		DialogActive = true;
		WasAborted = false;
		_interactingPlayer = player;
		SetupNPCs();

		_players = new List<PlayerBase>(MM.Get._playerManager.GetPlayers());
		foreach (PlayerBase p in _players)
		{
			Actor actor = p.GetComponent<Actor>();
			Bind(actor);
			if (actor._lockPlayer)
			{
				p._speed = Vector3.zero;
				p.ControlClearQueue();
				p.ControlStart(null);
			}
		}
	}

	private void Bind(Actor actor)
	{
		actor._controller = this;
		actor._boxOpenSound = Resources.Load(BoxOpenSound) as AudioClip;
		actor._boxCloseSound = Resources.Load(BoxCloseSound) as AudioClip;
		actor._boxResizeSound = Resources.Load(BoxResizeSound) as AudioClip;
	}

	private IEnumerator Conversation()
	{
		ArrayList nodes = JSON.Decode(_script.bytes)["script"] as ArrayList;

		while (_playersWalking > 0)
		{
			if (Aborted())
			{
				yield break;
			}
			yield return null;
		}

		List<Actor> actors = new List<Actor>(_npcs);
		foreach (PlayerBase p in _players)
		{
			actors.Add(p.GetComponent<Actor>());
		}
		foreach (Actor actor in actors)
		{
			actor.Enter();
		}
		yield return StartCoroutine(WaitForActors(actors));

		Actor speaker = null;
		foreach (Hashtable node in nodes)
		{
			if (node.ContainsKey("call"))
			{
				_objects[(int)(double)node["object"]].SendMessage((string)node["call"]);
				continue;
			}

			Actor next = node.ContainsKey("player") ? _players[(int)(double)node["player"]].GetComponent<Actor>() : _npcs[(int)(double)node["npc"]];
			// The one who spoke last closes their box when someone else answers.
			if (speaker != null && speaker != next)
			{
				speaker.ClearText(true);
			}
			speaker = next;
			speaker.SetText(Localize.Get((string)node["text"], Localize.Type.Dialog), true);

			float timer = 0.0f;
			while (true)
			{
				yield return null;
				if (Aborted())
				{
					yield break;
				}
				timer += PidTimer._deltaTime;
				bool skip = SkipPressed();
				if (!speaker.DialogFull)
				{
					if (skip)
					{
						speaker.Skip();
					}
				}
				else if (skip || (!_requireSkip && timer >= speaker.GetTime() + LINE_TIME))
				{
					break;
				}
			}
		}

		foreach (Actor actor in actors)
		{
			actor.Exit();
		}
		yield return StartCoroutine(WaitForActors(actors));
		End();
	}

	private IEnumerator WaitForActors(List<Actor> actors)
	{
		bool busy = true;
		while (busy)
		{
			busy = false;
			foreach (Actor actor in actors)
			{
				busy |= actor.EnteringOrExiting();
			}
			if (busy)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// The player who started the conversation can cancel it: everyone leaves it at once.
	/// </summary>
	private bool Aborted()
	{
		if (_interactingPlayer == null || !_interactingPlayer.GetInput().GetButtonDown(InputLayout.Button.CANCEL))
		{
			return false;
		}

		foreach (Actor actor in _npcs)
		{
			actor.Exit();
		}
		foreach (PlayerBase p in _players)
		{
			p.GetComponent<Actor>().Exit();
		}
		WasAborted = true;
		End();
		return true;
	}

	private bool SkipPressed()
	{
		foreach (PlayerBase p in _players)
		{
			if (p.GetInput().GetButtonDown(InputLayout.Button.INTERACT) || p.GetInput().GetButtonDown(InputLayout.Button.JUMP))
			{
				return true;
			}
		}
		return false;
	}

	private void End()
	{
		foreach (PlayerBase p in _players)
		{
			if (p.GetComponent<Actor>()._lockPlayer)
			{
				p.ControlClearQueue();
				p.ControlEnd(null);
			}
		}
		_players.Clear();
		_interactingPlayer = null;
		_playersWalking = 0;
		DialogActive = false;
	}
}
