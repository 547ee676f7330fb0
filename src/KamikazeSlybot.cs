using UnityEngine;

/*  
 *  KamikazeSlybot.cs
 *  This class handles the behaviour of the KamikazeSlyBot. This Slybot launches in a straight line.
*/
public class KamikazeSlybot : EnemyBase
{
	/*  Settings  */
	private string[] _animationNames = new string[] { "raket_01", "raket_02", "raket_03", "roket_04", "roket_05" };
	public AudioClip _rocketSound; // Sound that sonic makes while it is going in a straight line.
	public AudioClip[] _screamSounds; // Sound that sonic makes when it is close to the player.

	private AudioObject _rocketIdleObject;
	private AudioObject _screamObject;
	
	private bool _isAlive; // Whether or not it is alive.

	private FoldBehavior _fold;
	private GameObject _graphics; // The graphics of the sonic.
	private GameObject _collisionGO; // The collision of the sonic.

	private Transform _smoke; // The smoke behind the sonic.
	private Transform _smokeParent; // The parent of the smoke behind the sonic.
	private Transform _rocketBottom; // Object that is used for the collision of the bottom of the sonic.
	private Transform _rocketTop; // Object that is used for the collision of the top of the sonic.
	
	private float _rocketLength; // The length of the rocket.

	public float _speed = 15; // How fast the sonic launches.

	public override void Start()
	{
		base.Start();
		_fold = transform.Find("_Fold").GetComponent<FoldBehavior>();
		_graphics = transform.Find("_Fold/_Graphics").gameObject;
		_animation = _graphics.animation;
		CollisionBehavior thisColl = GetComponent<CollisionBehavior>();
		// Only the damage category is used, so contacts go through TakeDamage and explode the
		// rocket.
		thisColl.RegisterListner(this);
		thisColl._categoryFlag = CollisionBehavior.Category.damage;
		_rocketBottom = _graphics.transform.Find("roket_CTRL/_Collision/rocket/_Bottom");
		_rocketTop = _graphics.transform.Find("roket_CTRL/_Collision/rocket/_Top");
		_smokeParent = _graphics.transform.Find("roket_CTRL/_Collision/_RocketEffect");
		_smoke = _smokeParent.Find("Smoke");
		_rocketLength = Vector3.Distance(_rocketBottom.position, _rocketTop.position);
		
		// Hidden until Initialize fires it; one instance is reused for every launch.
		_graphics.SetActiveRecursively(false);
	}

    public void Initialize(Vector3 forward, Vector3 position)
	{
		// Reset smoke position
		_smoke.parent = _smokeParent;
		// Set rotation and position
		transform.forward = forward;
		transform.position = position;
		// Set smoke
		_smoke.particleEmitter.emit = true;
		// Set health
		_lifeBar._value = 1f;
		// Set life status
		_isAlive = true;
		// Set mesh
		_graphics.SetActiveRecursively(true);
		// Add to enemymanager
		MM.Get._enemyManager.AddEnemy(this);
		// Set animation
		_animation.Play(_animationNames[Random.Range(0, _animationNames.Length)]);
		// Set sound
		_rocketIdleObject = MM.Get._audioManager.PlaySound(_rocketSound, false, transform);
		_fold.ForceFoldOut();
	}
	
	public override void Update()
	{
		if (!_isAlive || PidTimer._isPaused)
			return;
		
		// Set frametime
		float delta = PidTimer._deltaTime;
		
		// Update position
		transform.position += _rocketTop.up * delta * _speed * MM.Get._enemyManager.GetMusicMod;
		
		// Check for collision
		Ray searchRay = new Ray(_rocketBottom.position, Vector3.Normalize(_rocketTop.position - _rocketBottom.position));
		// A 0.27 radius sweep along the rocket's own length detects any hit in the space the body
		// covers.
		if (Physics.SphereCast(searchRay, 0.27f, _rocketLength, Masks.Get("Collidable")))
			Kill();
		if (!_isAlive)
			return;
		// Screams once per launch when a collidable lies within 15 units ahead; Kill releases it
		// so the next launch can scream again.
		if (_screamObject == null 
		    && Physics.Raycast(searchRay, 15, Masks.Get("Collidable")))
			_screamObject = MM.Get._audioManager.PlaySound(
				_screamSounds[Random.Range(0, _screamSounds.Length)], false, transform);
	}
	
	public override void TakeDamage(Damage damage)
	{
		// Explode when take Damage.
		Kill();
	}
	
	public override void Kill()
	{
        // The alive check stops a second Kill in the same flight from playing the effects twice.
        if (_invincible || !_isAlive)
            return;

		// Reset lifebar
		if (_lifeBar)
		{
			_lifeBar._value = 0f;
			_lifeBar.LightUp();
		}
		// Play deathsound
		if (_deathSound)
			MM.Get._audioManager.PlaySound(_deathSound, false, transform.position);
		// Show particle efect
		if (_despawnEffect)
		{
			// Set position and group
			GameObject instance = MM.Get._prefabPoolManager.GetInstance(_despawnEffect, transform.position, Quaternion.identity);
			instance.transform.parent = transform.parent;
		}
		
		AudioObject.Release(ref _rocketIdleObject);
		AudioObject.Release(ref _screamObject);
		
		// It's dead so shut it down :)
		_isAlive = false;
		_smoke.parent = transform.parent;
		_smoke.particleEmitter.emit = false;
		_graphics.SetActiveRecursively(false);
		MM.Get._enemyManager.RemoveEnemy(this);
	}

	public override void OnDestroy() {
		AudioObject.Release(ref _rocketIdleObject);
		AudioObject.Release(ref _screamObject);
	}

	/// <summary>
	/// Left empty so the pooled rocket is not removed by the base destroy path.
	/// </summary>
	public override void Destroy() {}
}
