using UnityEngine;

/// <summary>
/// The Gourmand boss's laser attack. While active, the lasers sweep one of two rectangles of the
/// arena, and a player inside it takes laser damage (fatal, unless in smoke). Once the time that
/// SetRect gives runs out, the attack ends and the boss folds its lasers in.
/// </summary>
public class GourmandLaserField : MonoBehaviour
{
	public enum LaserRectangle { NORMAL, WASFED }

	[HideInInspector]
	public Gourmand _gourmand;
	/// <summary>
	/// The rectangles in the plane of play, relative to this transform: the short attack after an
	/// outside deactivate, and the long one when the boss is forced open after being fed.
	/// </summary>
	public Rect _normalRect;
	public Rect _wasFedRect;

	public bool Active { get; set; }

	private Rect _rect;
	private float _timer;
	private Damage _damage;

	void Start()
	{
		_damage = new Damage(Damage.DamageFlags.Laser, 1, Vector3.zero);
	}

	public void SetRect(LaserRectangle r, float time)
	{
		_rect = r == LaserRectangle.WASFED ? _wasFedRect : _normalRect;
		_timer = time;
	}

	void Update()
	{
		if (PidTimer._isPaused || !Active)
		{
			return;
		}

		_timer -= PidTimer._deltaTime;
		if (_timer <= 0f)
		{
			Active = false;
			_gourmand.FoldInLasers();
			return;
		}

		foreach (PlayerBase pb in MM.Get._playerManager.GetPlayers().ToArray())
		{
			Vector3 local = pb._position - transform.position;
			if (_rect.Contains(new Vector2(local.x, local.y)))
			{
				pb.TakeDamage(_damage);
			}
		}
	}
}
