using UnityEngine;
using Corgi;

/*
 * KamikazeSlybotControl.cs
 * This class handles the spawning of the kamikazeslybot. 
 * This script also handles whether the kamikazeslybot is going straight up or if it has to randomly go to places where the player is.
*/
public class KamikazeSlybotControl : MonoBehaviour
{
	/// <summary>
	/// Spawning above the top of the visible rectangle keeps the launch outside the view.
	/// </summary>
	private const float CameraYOffset = 5.0f; // Offset that is used to make sure that the rocket doesn't spawn in the view of the camera

	public Transform _kamikazeSlybot; // Object that gets loaded into the scene.
	public float _frequency = 20; // Frequency that the Slybot gets loaded.
	public bool _useMinAndMax; // Bool that disabled/enables going between to points. - Disabled is going straight up
	public float _rocketSpeed = 15;

	private KamikazeSlybot _activeSlybot; // Secured instance of the kamikazeslybot.
	private Transform _rotation; // Transform with the forward value that is used when we are going to spawn the object.
	private float _timer; // Timer that checks with the frequency value.

	//Used in the random state.
	private Vector2 _min; // Minimum random X location.
	private Vector2 _max; // Maximum random X location.
	
	// Used when switching from 2 point to random.
	private Vector3 _spawnPos;
	private Quaternion _spawnRot;

    private int _count = 0;

	// Function called by unity when object is started in scene.
	private void Awake()
	{
		// Get colliderobject.
		BoxCollider areaOfEffect = transform.FindChild("_Collision").GetComponent<BoxCollider>();
		ActivationControl activeControl = GetComponent<ActivationControl>();
		
		// Get active point.
		_rotation = transform.Find("_Rotation");
		
		// Get min and max X value.
		_min = (Vector2)transform.Find("_Min").position;
		// Only x of these points is used, as the random range for the spawn.
		_max = (Vector2)transform.Find("_Max").position;
		
		// Set default spawn data.
		_spawnPos = transform.position;
		_spawnRot = transform.rotation;

		// Get matrix
		Matrix4x4 matrix = areaOfEffect.transform.localToWorldMatrix;
		// Calculate points in the collider
		Vector3 min = matrix.MultiplyPoint3x4(areaOfEffect.center - areaOfEffect.size * 0.5f);
		Vector3 max = matrix.MultiplyPoint3x4(areaOfEffect.center + areaOfEffect.size * 0.5f);
		// Set that as the new SlybotControl position
		transform.position = (max + min) * 0.5f;

		// Set the activationDistance of the ActivationControl component to the same as the collider
		activeControl._activationDistance = new Vector2((max - min).x, (max - min).y);
		// Destroy the collider object.
		Destroy(areaOfEffect);

		// Set timer with random time variance.
		_timer = Random.Range(0f, _frequency);
	}
	
	// Function called by unity after Awake
	
	private void Start()
	{
		// Secure an instance of the kamikazeslybot
		Transform instance = (Transform)Object.Instantiate(_kamikazeSlybot, _spawnPos, _spawnRot);
		// A single instance is reused, so a new launch restarts the rocket even if it is still
		// flying.
		_activeSlybot = instance.GetComponent<KamikazeSlybot>();
		_activeSlybot._speed = _rocketSpeed;
	}
	
	// Function called by unity every frame
	 
	private void Update()
	{
        // The timer also freezes while a music box is active.
        if (PidTimer._isPaused || MM.Get._enemyManager.ActiveMusicBox)
            return;

        _timer += PidTimer._deltaTime;
		if (_timer > _frequency)
		{
			// The modulo keeps the overshoot, so the interval does not drift; a _frequency of zero
			// would break it.
			_timer %= _frequency;
			// Retrieve Camera.
			float y = MM.Get._cameraManager.GetCurrentCamera().GetVisibleRect().yMax + CameraYOffset;

            // Check whether we are using one position, or a random one between Min and Max
			if (!_useMinAndMax)
			{
				// Set Slybot
				_activeSlybot.Initialize(_rotation.forward, new Vector3(_rotation.position.x, y, _rotation.position.z));
			}
			else
			{
				// Set new random position between the Min and Max
				Vector3 position = new Vector3(Random.Range(_min.x, _max.x), y);
				PlayerBase player = MM.Get._playerManager.GetClosestPlayer(position);
				// With no player, no rocket launches this period and the timer still resets.
				if (player != null) {
				    Vector3 direction = Vector3.Normalize(player._aabb._position - position);
				    // Spawn the kamikazeslybot and let it move in the new direction
				    _activeSlybot.Initialize(direction, position);
				}
			}
		}
	}
}
