/*
 * Drives an eye enemy that stays hidden until Begin hands it a transform, which then flies toward
 * the camera. Once that eye passes the camera, the opening appears and its light, sound and colors
 * fade in, while the body wanders inside an XY box and steers toward the nearest exposed player. A
 * cone mesh runs from the body to the opening, and its colors shift as players are spotted.
 * FixedUpdate clears the spotted flag each step and OnTouch sets it again. Update turns the flag
 * into a spotted factor, and damage is dealt only once that factor reaches 1.
 */
using UnityEngine;

public class KensEye : CollisionBehavior, ICollisionBehaviour {
    public Damage _damage;
    public int _nr;
    CollisionBehavior.Type ICollisionBehaviour._type { get { return CollisionBehavior.Type.noType; } }
    /// <summary>
    /// Fade level in 0..1 that scales both material alphas and the light intensity; Update raises
    /// it by 2 per second, so a full fade-in takes 0.5 s.
    /// </summary>
    private float _masterAlpha = 0.0f;
    public Vector3 _limitMin;
    public Vector3 _limitMax;
    public Transform _opening;
    private Vector3 _openingStartPosition;
    /// <summary>
    /// Random phase in 0..1 that offsets the opening's wobble in LateUpdate, so each instance
    /// starts its wobble at a different point of the cycle.
    /// </summary>
    private float _openingT;
    private ParticleSystem _sparks;
    public Color _colorNormal = new Color(0.32f, 0.78f, 1.0f, 0.4f);
    public Color _colorSpotted = new Color(1.0f, 0.0f, 0.0f, 0.6f);
    public Color _coneColorNormal = new Color(0.32f, 0.78f, 1.0f, 0.2f);
    public Color _coneColorSpotted = new Color(1.0f, 0.0f, 0.0f, 0.3f);
    public float _timeInSpotLight = 0.2f;
    private Mesh _mesh;
    /// <summary>
    /// Shared by both meshes: BuildCircleMesh puts the fan centre at index 0, then BuildConeMesh
    /// and UpdateConeMesh overwrite index 0 with the cone point, turning the flat fan into a cone.
    /// </summary>
    private Vector3[] _vertices;
    private int[] _triangles;
    private Transform _eye;
    private Vector3 _eyePosition;
    private Vector3 _velocity = Vector3.zero;
    private Vector3 _toCamera;
    private Material _material;
    private Material _coneMaterial;
    private Transform _conePoint;
    /// <summary>
    /// Ramps between 0 and 1; OnTouch deals damage only at exactly 1. With _timeInSpotLight 0.2 it
    /// takes 0.2 s of continuous spotting to get there.
    /// </summary>
    private float _spottedFactor = 0.0f;
    private bool _spottedThisFrame;
    private int _numVerticesOnCircle = 48;
    /// <summary>
    /// Scaled by localScale.x in Start after the circle mesh is built, so mesh vertices keep the
    /// local 2.5 while IsPlayerExposed uses the world-sized radius.
    /// </summary>
    private float _radius = 2.5f; 
    /// <summary>
    /// Set to 1 when the eye passes the camera and decays at 0.2 per second; it holds back movement
    /// and pushes the opening back in z until it settles.
    /// </summary>
    private float _eyeOffset = 0.0f;
    private float _sparkTimer;
    private Light _light;
    private float _lightIntensity;
	public AudioClip _audioIdle;
	private AudioObject _audioObjectIdle;
	private float _audioIdleVolume;
    /// <summary>
    /// Start must build both meshes before SetColor reads their materials. The light's intensity is
    /// stored and then zeroed so it can fade in, and the whole hierarchy is deactivated until
    /// Begin.
    /// </summary>
    public override void Start()
    {
        _openingStartPosition = _opening.position;
        _sparks = _opening.FindChild("sparks").GetComponent<ParticleSystem>();
        _openingT = Random.value;
        _sparkTimer = 0.0f;
        _conePoint = _opening.FindChild("conePoint");
        RegisterListner(this);
        BuildCircleMesh();
        BuildConeMesh();
        float a = Random.value * Mathf.PI * 2.0f;
        _velocity.x = Mathf.Cos(a);
        _velocity.y = Mathf.Sin(a);
        _velocity.z = 0.0f;
        _radius *= transform.localScale.x;
        SetColor();
        _light = GetComponentInChildren<Light>();
        if(_light != null)
        {
            _lightIntensity = _light.intensity;
            _light.intensity = 0.0f;
        }
        gameObject.SetActiveRecursively(false);
       
    }
	/// <summary>
	/// Ignored while the object is active, so repeated calls do nothing. The given transform
	/// becomes the flying eye, aimed at a point 0.4 right of the camera.
	/// </summary>
	public void Begin(Transform tt){
		if(!gameObject.active){
			_masterAlpha = 0.0f;
			gameObject.SetActiveRecursively(true);
			_opening.gameObject.SetActiveRecursively(false);
            _eye = tt;
            // Detached so that the world position LateUpdate writes is not moved by this object's
            // own motion.
            _eye.transform.parent = null;
			_eyePosition = _eye.position;
            _toCamera = (MM.Get._cameraManager.GetCurrentCamera().transform.position + Vector3.right * 0.4f - _eyePosition).normalized;
            _audioObjectIdle = MM.Get._audioManager.PlaySound(_audioIdle, true, this.transform);
            _audioIdleVolume = _audioObjectIdle.Volume;
            // Starts silent; LateUpdate raises the volume as _eyeOffset decays.
            _audioObjectIdle.SetVolume(0.0f);
		}
	}
    public override void OnDestroy()
    {
        base.OnDestroy();
        AudioObject.Release(ref _audioObjectIdle);
    }
    public override void Update()
    {
        if (PidTimer._isPaused)
            return;

        float dt = PidTimer._deltaTime;
        if (_eye != null){
            // The eye moves 30 units per second; when its z drops 2 below the camera's, it is
            // hidden and the opening takes over.
            _eyePosition += _toCamera * 30 * dt;
                if (_eyePosition.z < MM.Get._cameraManager.GetCurrentCamera().transform.position.z - 2.0f)
                {
                    _eyeOffset = 1.0f;
                    _opening.gameObject.SetActiveRecursively(true);
                    _eye.gameObject.SetActiveRecursively(false);
                    _eye = null;
                }
                
            }


        if (_opening.gameObject.active)
        {
            _opening.transform.LookAt(transform.position);
        }
        
        // With _eyeOffset decaying from 1 at 0.2 per second, everything below waits about 2 s
        // after the opening appears.
        if (!_opening.gameObject.active || _eyeOffset > 0.6f)
            return;

		_masterAlpha = Mathf.Clamp01(_masterAlpha + dt * 2);
        
        // Rises or falls by dt / _timeInSpotLight per frame. For example, with dt 0.02 each frame
        // moves the factor by 0.1, so 10 spotted frames reach 1.
        if (_spottedThisFrame)
        {
            _spottedFactor = Mathf.Min(_spottedFactor + dt / _timeInSpotLight, 1.0f);
        }
        else
        {
            _spottedFactor = Mathf.Max(_spottedFactor - dt / _timeInSpotLight, 0.0f);
        }

        SetColor();
        if (_light != null)
        {
            _light.intensity = _lightIntensity * _masterAlpha;
        }

        // Sparks start only after the fade-in completes. Each burst has 5 to 11 particles, because
        // the integer Random.Range excludes its maximum, and bursts come every 1.2 to 5 s.
        if(_masterAlpha >= 1)
        {
            _sparkTimer -= dt;
            if(_sparkTimer < 0.0f)
            {
                _sparks.Emit(Random.Range(5, 12));
                _sparkTimer = Random.Range(1.2f, 5.0f);
            }
        }

		float speed = ((int)MM.Get._gameManager.CurrentDifficulty == 0) ? 3.5f : 4.0f;

        // Clamps the position to the box and points the offending velocity component back inside.
        // Using Abs means a body that stays outside is never turned outward again. The z axis is
        // not limited.
        Vector3 p = transform.position;
        if (p.x < _limitMin.x) { p.x = _limitMin.x; _velocity.x = Mathf.Abs(_velocity.x); }
        if (p.x > _limitMax.x) { p.x = _limitMax.x; _velocity.x = -Mathf.Abs(_velocity.x); }
        if (p.y < _limitMin.y) { p.y = _limitMin.y; _velocity.y = Mathf.Abs(_velocity.y); }
        if (p.y > _limitMax.y) { p.y = _limitMax.y; _velocity.y = -Mathf.Abs(_velocity.y); }
        transform.position = p;

        // Turns the heading at most 30 degrees per second. The velocity is then rescaled to speed,
        // because with no target AdjustTowardPlayer leaves its length untouched.
        AdjustTowardPlayer(dt, 30.0f);
        _velocity = _velocity.normalized * speed;
        transform.position += _velocity * dt;
        // The cone's apex follows the cone point, which moves with the opening.
        UpdateConeMesh();

        if (EditorInterface.Get._layerAI)
        {
        }
    }

    private void SetColor()
    {
        Color c = Color.Lerp(_coneColorNormal, _coneColorSpotted, _spottedFactor);
        c.a *= _masterAlpha;
        _coneMaterial.SetColor("_MainColor", c);
        c = Color.Lerp(_colorNormal, _colorSpotted, _spottedFactor);
        c.a *= _masterAlpha;
        _material.SetColor("_MainColor", c);
    }

    public override void LateUpdate()
    {
        if (PidTimer._isPaused)
            return;

        base.LateUpdate();

        float t = PidTimer._time;
        float dt = PidTimer._deltaTime;

        // Decays from 1 to 0 over 5 s.
        _eyeOffset = Mathf.Max(0.0f, _eyeOffset - dt * 1.0f / (5.0f));
        Vector3 p = _openingStartPosition;
        // Lissajous wobble of radius 0.5 around the start position, with x repeating about every
        // 9.1 s and y about every 6.7 s.
        p.x += Mathf.Cos((t * 0.11f + _openingT) * Mathf.PI * 2.0f) * 0.5f;
        p.y += Mathf.Sin((t * 0.15f + _openingT) * Mathf.PI * 2.0f) * 0.5f;
        // The cubic makes the pull-back fall off fast: at offset 1 the opening sits 24 units back
        // (27 when _nr is not 0), and at 0.5 only 3 units back.
        p.z -= Mathf.Pow(_eyeOffset, 3.0f) * (_nr == 0 ? 24.0f : 27.0f);
        _opening.position = p;

        // Volume rises from 0 to the stored level as _eyeOffset falls, reaching full level once
        // the opening has settled.
        if(_audioObjectIdle && _eye == null)
        {
            _audioObjectIdle.SetVolume((1.0f - _eyeOffset) * _audioIdleVolume);
        }

        // Applies the position that Update integrated, so the eye is drawn where it was moved this
        // frame.
        if (_eye != null){
            _eye.position = _eyePosition;
		}
    }

    /// <summary>
    /// Chooses the nearer of the players exposed to the body, ignoring the cone radius, and turns
    /// the heading toward that player by at most angleSpeed * dt degrees. It leaves _velocity unit
    /// length when a target exists and unchanged when none does.
    /// </summary>
    private void AdjustTowardPlayer(float dt, float angleSpeed)
    {
        PlayerBase target = null;
        PlayerBase player1 = MM.Get._playerManager.GetPlayer(0);
        PlayerBase player2 = MM.Get._playerManager.GetPlayer(1);

        if (!IsPlayerExposed(player1, false))
            player1 = null;

        if (!IsPlayerExposed(player2, false))
            player2 = null;


        if (player1 != null && player2 != null)
        {
            float squaredDistance1 = (player1._aabb._position - transform.position).sqrMagnitude;
            float squaredDistance2 = (player2._aabb._position - transform.position).sqrMagnitude;
            // Ties go to player two.
            target = squaredDistance1 < squaredDistance2 ? player1 : player2;
        }
        else 
        {
            target = (player1 != null) ? player1 : player2;
        }

        

        if (target != null)
        {
            //Calculate vector towards player
            Vector3 toPlayer = target._aabb._position - transform.position;
            // Steering works only in the XY plane.
            toPlayer.z = 0;
            toPlayer.Normalize();

            _velocity.Normalize();

            //Calculate desired angle and try to achieve wanted angle
            float c = Mathf.Atan2(_velocity.y, _velocity.x) * Mathf.Rad2Deg;
            float t = Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg;
            // DeltaAngle returns the shortest signed difference, so going from 170 to -170 gives
            // +20, not -340. For example, with dt 0.02 and angleSpeed 30, a 90 degree gap closes
            // by 0.6 degrees per frame.
            float fD = Mathf.DeltaAngle(c, t);
            float newAngle = c + Mathf.Clamp(fD, -angleSpeed * dt, angleSpeed * dt);
            newAngle *= Mathf.Deg2Rad;

            _velocity.x = Mathf.Cos(newAngle);
            _velocity.y = Mathf.Sin(newAngle);
        }
    }

    /// <summary>
    /// Builds a fan with the centre at vertex 0 and N rim vertices. For N = 48 that makes 49
    /// vertices and 144 indices. Each triangle is ordered centre, i+1, i, and the last one wraps
    /// back to vertex 1.
    /// </summary>
    private void BuildCircleMesh() 
    {
        _vertices = new Vector3[_numVerticesOnCircle + 1];
        _triangles = new int[_numVerticesOnCircle * 3];
        int triangleWriteOffset = 0;

        for (int i = 0; i < _numVerticesOnCircle + 1; i++)
        {
            if(i == 0)
            {
                _vertices[i] = Vector3.zero;
            }
            else
            {
                // Rim vertex i sits at angle (i-1)/N of a full turn, which is 7.5 degree steps for
                // 48 vertices.
                float t = (float)((i - 1) % _numVerticesOnCircle) / (float)_numVerticesOnCircle * Mathf.PI * 2.0f;
                _vertices[i] = new Vector3(Mathf.Cos(t) * _radius, Mathf.Sin(t) * _radius, 0.0f);

                if(i < _numVerticesOnCircle)
                {
                    _triangles[triangleWriteOffset + 0] = 0;
                    _triangles[triangleWriteOffset + 2] = i;
                    _triangles[triangleWriteOffset + 1] = i + 1;
                }
                else
                {
                    _triangles[triangleWriteOffset + 0] = 0;
                    _triangles[triangleWriteOffset + 2] = i;
                    _triangles[triangleWriteOffset + 1] = 1;
                }

                triangleWriteOffset += 3;
            }
        }

        Transform child = transform.Find("_GraphicsCircle");
        // Renderer.material yields a per-object material instance, so color changes affect only
        // this eye.
        _material = child.renderer.material;
    }

    private void BuildConeMesh()
    {
        // In the UVs the apex gets u = 1 and every rim vertex u = 0, so the texture runs along the
        // cone's length.
        _vertices[0] = transform.InverseTransformPoint(_conePoint.position);
        Vector2[] uv = new Vector2[_vertices.Length];
        uv[0] = new Vector2(1.0f, 0.5f);
        for(int i = 1; i < uv.Length; i++)
        {
            uv[i] = new Vector2(0.0f, 0.5f);
        }

        _mesh = new Mesh();
        _mesh.name = "LightCone";
        _mesh.vertices = _vertices;
        _mesh.uv = uv;
        _mesh.triangles = _triangles;

        Transform child = transform.Find("_GraphicsCone");
        _coneMaterial = child.renderer.material;
        Color c = _coneMaterial.GetColor("_MainColor");
        c.a = 0.05f;
        _coneMaterial.SetColor("_MainColor", c);

        MeshFilter filter = child.GetComponent<MeshFilter>();
        filter.mesh = _mesh;
    }

    private void UpdateConeMesh()
    {
        _vertices[0] = transform.InverseTransformPoint(_conePoint.position);
        _mesh.vertices = _vertices;
        // Bounds are recomputed because the apex moves every frame.
        _mesh.RecalculateBounds();
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "generic.png");
    }

    void OnDrawGizmosSelected()
    {
        // Draws the movement box as a flat rectangle in the editor.
        Vector3 center = (_limitMin + _limitMax) * 0.5f;
        Vector3 size = _limitMax - _limitMin;
        size.z = 0.0f;
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(center, size);
    }

    /// <summary>
    /// Returns false for a null player or one whose _inSmokeBomb is non-zero. Otherwise it tests
    /// the four corners of the tight box, each inset 0.25: i = 0 and 1 are the lower corners, 2 and
    /// 3 the upper. A corner counts when a Block-layer linecast from 4 units lower in z reaches it
    /// unblocked. With considerLightCone set, the corner must also lie within _radius of the body
    /// in XY.
    /// </summary>
    private bool IsPlayerExposed(PlayerBase player, bool considerLightCone)
    {
        if (player == null)
            return false;

        if (player._inSmokeBomb == 0.0f)
        {
            int blockMask = (1 << LayerMask.NameToLayer("Block"));
            const int points = 4;
            for (int i = 0; i < points; ++i)
            {
                Vector3 p = player._tightAABB._position;
                if(i % 2 == 0)
                {
                    p.x -= player._tightAABB._extents.x - 0.25f; 
                }
                else
                {
                    p.x += player._tightAABB._extents.x - 0.25f;
                }
                if(i < 2)
                {
                   p.y -= player._tightAABB._extents.y - 0.25f;
                }
                else
                {
                    p.y += player._tightAABB._extents.y - 0.25f;
                }
                if (!Physics.Linecast(p - Vector3.forward * 4.0f, p, blockMask))
                {
                    Vector3 toPlayer = p - transform.position;
                    toPlayer.z = 0;

                    bool inCone = toPlayer.sqrMagnitude < (_radius * _radius);
                    if(!considerLightCone || inCone)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void FixedUpdate()
    {
        // Cleared each physics step; OnTouch must set it again for spotting to keep building.
        _spottedThisFrame = false;
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Only the first exposed player per step counts. Because Update clamps the factor with
        // Min, it can reach exactly 1.0 and allow damage.
        if (!_spottedThisFrame && (object)icb is PlayerBase)
        {
 
            if (!IsPlayerExposed(icb as PlayerBase, true))
                return;

            _spottedThisFrame = true;
            if(_spottedFactor == 1.0f && (object)icb is IDamageable)
            {
                IDamageable target = (object)icb as IDamageable;
                Vector3 normal = Vector3.zero;
                // The first contact normal is passed with the damage when a collision is present;
                // otherwise the normal is zero.
                if(args._collision != null && args._collision.contacts.Length > 0)
                {
                    normal = args._collision.contacts[0].normal;
                }

                target.TakeDamage(new Damage(_damage, normal));
            }
        }
    }
}
