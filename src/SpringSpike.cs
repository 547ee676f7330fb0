/*
 * A spring trap that launches whenever a player overlaps its takeoff box while its animation is
 * idle. Start copies a child BoxCollider into an oriented box and removes the collider. On
 * overlap, Update plays the animation and jump sound unless the player's _inSmokeBomb is nonzero,
 * and attaches a trail to the spring top if none is active. Later updates detach that trail past
 * 0.28 normalized time and play the land sound once as the animation crosses 0.5555556.
 */
using UnityEngine;

public class SpringSpike : EnemyBase {

	public Transform _trail;
	private GameObject _graphics;
	private GameObject _damageCollision;
	private Transform _top;
	private Transform _activeTrail;
	public AudioClip _audioJump;
	public AudioClip _audioLand;

	private float _animationNormalizedTime;
	private BVOBB _obb;


	public override void Start ()
	{
		base.Start ();
		_graphics = transform.Find("_Graphics").gameObject;
		_damageCollision = _graphics.transform.Find("springTop/_Collision").gameObject;
		_animation = _graphics.animation;

		_damageCollision.GetComponent<CollisionBehavior>().RegisterListner(this);
		_top = _graphics.transform.Find("springTop");

		_animation["Take 001"].wrapMode = WrapMode.Once;

		BoxCollider box = transform.Find("_TakeoffBox").GetComponent<BoxCollider>();
		_obb = new BVOBB ();
		_obb._position = box.transform.position;
		// The extents are double the collider's extents scaled by local scale: extents 0.5 with
		// scale 2 give 2.
		_obb._extents = 2 * new Vector3(box.extents.x * box.transform.localScale.x, box.extents.y * box.transform.localScale.y, box.extents.z * box.transform.localScale.z);
		_obb.SetAxes (box.transform.right, box.transform.up);
		// Once its shape is copied, the collider is removed, so overlap tests use only _obb.
		Destroy(box);
	}
	
	public override void Update ()
	{
		// if pause, return!
		if (PidTimer._isPaused)
		{
			return;
		}
		
		if (_activeTrail && _animation["Take 001"].normalizedTime > 0.28f)
		{
			// Reparenting to the level root stops the trail from following the spring top;
			// clearing the field lets the next launch make a new one.
			_activeTrail.parent = MM.Get._levelManager.GetLevelRoot().transform;
			_activeTrail = null;
		}
		
		float normalizedTime = _animation["Take 001"].normalizedTime;
		// The land sound fires only on the update that crosses the threshold, compared against the
		// previous value stored below.
		if (normalizedTime >= 0.5555556f && _animationNormalizedTime < 0.5555556f)
		{
			MM.Get._audioManager.PlaySound(_audioLand, false, _graphics.transform);
		}
		_animationNormalizedTime = normalizedTime;
		
		if (EditorInterface.Get._layerCollision || EditorInterface.Get._layerGameplay)
		{
			_obb.RenderWireframe(Color.red);
		}
		
		// Players are only tested while the animation isn't playing, so a launch can't restart
		// mid-animation.
		if (!_animation.isPlaying)
		{
			foreach (PlayerBase player in MM.Get._playerManager.GetPlayers())
            {
                if (_obb.Intersects(player._aabb))
                {
                    if (player._inSmokeBomb == 0f)
                    {
                        _animation.Play();

                        MM.Get._audioManager.PlaySound(_audioJump, false,
                            _graphics.transform.FindChild("springTop"));
                    }

                    if (!_activeTrail)
                    {
                        _activeTrail =
                            (Transform)
                            Instantiate(_trail, transform.position, Quaternion.identity);
                        _activeTrail.parent = _top;
                        _activeTrail.localPosition = Vector3.forward * 0.2f;
                    }
                }
            }
		}
	}

}
