/*
 * A deployed smoke bomb whose sphere collider grows to radius 4, shrinks away during its last
 * second, and is destroyed after 10 seconds. A static count of live bombs lets TestRay skip
 * raycasts when none exist. Otherwise TestRay reports whether the segment, or a line along Z
 * through either endpoint, hits a bomb. Touching players are marked and enemy audio is lowered.
 */
using UnityEngine;
using System;

public class SmokeBombDeployed:CollisionBehavior, ICollisionBehaviour
{
	public bool _challenge = false;
	public Color _outLineColor = new Color(0.75f, 0.75f, 0.75f, 1.0f);
	
    /// <summary>
    /// Shared by all instances; Start increments it and OnDestroy decrements it.
    /// </summary>
    private static int numSmokeBombs = 0;
	private float _currentRadius = 0.0f;
	private float _timer = 10;
	private float _radius = 4.0f;
	
	private SphereCollider _sphere;
	private Transform _innerCircle;
	private Vector3 _startSize;
	private AudioType.Category[] _categories = new AudioType.Category []{ AudioType.Category.Enemy };
	
	CollisionBehavior.Type ICollisionBehaviour._type
	{
		get
		{
			return Type.noType;
		}
	}
	
	// Use this for initialization
	public override void Start()
	{
	    base.Start();
        RegisterListner(this);
        _sphere = GetComponent<SphereCollider>();
        
        // The collider starts at radius 0 and grows in Update.
        UpdateCollider(_currentRadius);
        
        numSmokeBombs++;
        
        if(_challenge)
        {
        	_innerCircle = transform.Find("Outline2");
        	Material _outlineMaterial = _innerCircle.renderer.material;
        	_outlineMaterial.SetColor("_TintColor", _outLineColor);
        	_startSize = _innerCircle.localScale;
        }
	}
    public override void OnDestroy()
    {
        numSmokeBombs--;
    }

    void UpdateCollider(float r)
    {
        _sphere.radius = r;
    }

	// Update is called once per frame
	public override void Update()
	{
		if (PidTimer._isPaused)
        {
            return;
        }

		float dt = PidTimer._deltaTime;

		// The radius moves at 10 units per second. It reaches 4 after 0.4 s, and once _radius
		// drops to 0 at timer 1, it collapses in another 0.4 s.
		_currentRadius = Mathf.MoveTowards(_currentRadius, _radius, dt*10);
		UpdateCollider(_currentRadius);
	
		_timer-=dt;
		
		if(_timer<1)
		{
			_radius = 0;
		}
		
		if(_timer<=0)
		{
			Destroy(gameObject);
		}
		
		if(_challenge)
		{
			// The inner outline shrinks linearly over the full 10 seconds; with 7 s remaining, t
			// is 0.3 and it is at 70% of its start size.
			_innerCircle.localScale = Vector3.Lerp(_startSize, Vector3.zero, 1.0f-(_timer/10.0f));
		}
		
		if(EditorInterface.Get._layerCollision)
		{
			Color c = _timer<1.0f?Color.red:Color.green;
		}
    }

    public static bool TestRay(Vector3 a, Vector3 b)
    {
        if(numSmokeBombs == 0)
        {
            return false;
        }

        int mask = Masks.Get("CollisionBehaviour");

        RaycastHit[] result = Physics.RaycastAll(a, (b-a).normalized, (b-a).magnitude, mask);

        foreach (RaycastHit hit in result)
        {
            if (hit.collider.GetComponent<SmokeBombDeployed>() != null)
            {
                return true;
            }
        }

		// A raycast does not hit a collider it starts inside. These lines along Z, running 10
		// units either side of each endpoint, catch an endpoint that sits within a bomb.
		result = Physics.RaycastAll(a-Vector3.forward*10.0f, Vector3.forward, 20.0f, mask);

        foreach (RaycastHit hit in result)
        {
            if (hit.collider.GetComponent<SmokeBombDeployed>() != null)
            {
                return true;
            }
        }

		result = Physics.RaycastAll(b-Vector3.forward*10.0f, Vector3.forward, 20.0f, mask);

        foreach (RaycastHit hit in result)
        {
            if (hit.collider.GetComponent<SmokeBombDeployed>() != null)
            {
                return true;
            }
        }

        return false;
    }
	
    public void OnTouch(ICollisionBehaviour icb,CollisionBehavior.CollisionArgs args) 
	{
		if(icb._type == CollisionBehavior.Type.player)
		{
			PlayerBase pb = icb as PlayerBase;
			pb._inSmokeBomb = Time.fixedTime*2.0f;
			
			// Each touch by a player sets the Enemy audio category to 0.4 volume.
			MM.Get._audioManager.SetCategoryVolumes(_categories, 0.4f);
		}
	}
}
