using UnityEngine;
using System.Collections.Generic;

public class AntiGravityNode : EnemyBase, IInstanceReferencee
{
    //point to another node via inspector to create the field
    public AntiGravityNode _pointToNode = null;
    private AntiGravityNode _pointingNode = null;
    private Transform _rod;
    public Material _outlineMaterial;
    public Material _areaMaterial;
    public Color _outlineColor = Color.black;
    public Color _areaColor    = Color.white;
    public float  uvScale      = 0.25f;
    public Vector2 _uvRoll     = Vector2.zero;
    public Vector2 _uvRoll2    = Vector2.zero;
    public AudioClip _idleSound;
    public AudioClip _zoneSound;
    public AudioClip _swallowSound;
    [HideInInspector]
    public AudioObject _zoneAudio;
    private AudioObject _idleAudio;
    private GameObject _graphicsBase;//since we cannot instantiate the prefab we have to toggle the actual children

    private float _rodOffset = 0.1f;//allow free offsets for any prefab angles
    private bool _turnedOn = true;//we turn this off to disable the field
    private float _moveSpeed = 1f;//this slowly approaches 0 or 1 based on _turnedOn. Multiply by this to get speed results

    //objects/components we need
    private GameObject _collisionObject;
    private GameObject _outline;
    private GameObject _graphics;
    //mesh we will generate for the collision speed
    private Mesh    _graphicsMesh;
    private Mesh    _outlineMesh;
    private Vector2 _uvOffset   = Vector2.zero;//between 0-1
    private Vector2 _uvOffset2  = Vector2.zero;//between 0-1
    private Vector3 _midPos     = Vector3.zero;//we will transform the positions into UVs
    private bool    _inControl  = false;//is this node in control of calculating mesh info
    private float   _time       = 0f;//used for sine wave
    private Vector3[] _graphicsVerts;//so we can animate the mesh size
    private Vector3[] _outlineVerts;//so we can animate the mesh size
    private List<AntiGravityNode> _nodes;//a location to keep all of the nodes that we point to for the consecutive calls to generate a mesh

    private float _fullAlpha    = 0.8f;//there are two layers that need alphas
    private float _currentAlpha = 0f;//deltaTime towards full when alive, 0 when dead
    private float _masterAlpha  = 1f;//the number we will multiply current alpha by. need to clamp between 0-1 once divided
    
    public AntiGravityNode(){}

    //recursively build a list of nodes so we can find the mid position. This will add it to the end of the list, so we won't double add the calling node
    private void GetChain(ref List<AntiGravityNode> l, AntiGravityNode agn)
    { 
        // The chain is walked along _pointToNode until it returns to agn, so a closed loop stops
        // at the starting node. An open chain stops at the first null link. agn itself is never
        // added, because the caller has already put it at the head of the list.
        if(this!=agn)//look for the relative node, otherwise we get an infinite loop
        { 
            l.Add (this);
        }
        else
        {
            return;
        }

        if(_pointToNode)
        {
            // The recursion depth equals the chain length, and the list is passed by ref so every
            // node appends to the same list.
            _pointToNode.GetChain(ref l, agn);
        }
    }

    //destroy the origional point
    private void DestroyPrevious(AntiGravityNode agn, ref AudioObject ao)
    {
        // Each visited node gives up mesh control. Only nodes that still own a field are marked
        // dead, so they fade out in Update. ao ends up holding the zone audio of the last such
        // node in the walk.
        _inControl = false;
        if(_collisionObject!=null)
        {
            _dead = true;
            ao = _zoneAudio;
        }

        // The walk stops when it reaches agn, the node being killed, or when a link is null.
        if(this!=agn && _pointToNode!=null)
        {
            _pointToNode.DestroyPrevious(agn, ref ao);
        }
        else
        {
            return;
        }
    }

    private void DestroyArea()
    {
        // This is only reached once the fade has reached zero. Clearing _dead here lets a node
        // that still has its graphics continue as a live member.
        if(_collisionObject!=null)
        {
            Destroy(_collisionObject);
            Destroy(_outline);
            Destroy(_graphics);
            _collisionObject = null;
            _outline = null;
            _graphics = null;
            _dead = false;
        }

        //destroy the origional point
        if(!_graphicsBase.active)
        {
            // The node object itself is removed only if it was killed, because Kill turns
            // _graphicsBase off.
            Destroy();
        }
    }

    //ActivationControl stuff
    public void Awake()
    {
        _graphicsBase = transform.Find("_Graphics").gameObject;
        _rod = transform.Find("_Graphics/raysphere/rod");
        CollisionBehavior cb = transform.Find("_Collision").GetComponent<CollisionBehavior>();
        cb.RegisterListner(this);
        cb._categoryFlag = CollisionBehavior.Category.damage;
        // A random phase keeps the rods of separate nodes from bobbing in step.
        _time = Random.Range(0f,10f);
        // _fullAlpha is the outline's target alpha. _masterAlpha is the area's alpha as a 0-1
        // fraction of it.
        _fullAlpha = _currentAlpha = 0.8f;
        _masterAlpha = 1f;
    }

    public void ResolveReferences()
    {
        _pointToNode = ActivationControl.ResolveReference<AntiGravityNode>(_pointToNode);
    }

    //build mesh to collide against. We will only build this mesh from the first node that generates an array of 3 or more nodes
    public override void Start()
    {
        base.Start();
        _rod.localPosition = Vector3.forward * Mathf.Sin(_time * 2f) * _rodOffset;
        //copy the material so I can edit it per object, shared material's can't be edited without messing with all of the prefabs
        _areaMaterial = Instantiate(_areaMaterial) as Material;
        _outlineMaterial = Instantiate(_outlineMaterial) as Material;
        _outlineMaterial.SetColor("_Color", Color.white);
        _idleAudio = MM.Get._audioManager.PlaySound(_idleSound, true, transform.position);
        // Not forced, so any node that another node already points at skips the build. The first
        // node of a chain to Start ends up owning the field.
        BuildCollision(false);
    }

    public void SetRodPos()
    { 
        _rod.localPosition = Vector3.forward * Mathf.Sin(_time * 2f) * _rodOffset;
    }

    //we will have them face the same direction, so we don't need to worry about a reflection on the plane, then lock all of the z positions
    public void LockZPos()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, -0.5f);
    }

    public override void Update()
    {
        base.Update();
        // While paused, time, fades and UV scroll all freeze.
        if(PidTimer._isPaused) return;
        float delta = PidTimer._deltaTime;
        _time += delta * _moveSpeed;

        //this will destroy the collision zone, nothing else will be destroyed
        if(_dead)
        {
            // Fade out at 0.5 alpha per second. On about 75% of frames a random jitter of -0.15 to
            // +0.10 is added, which gives a flicker that tends downward.
            _currentAlpha = Mathf.MoveTowards(_currentAlpha, 0f, delta*0.5f);
            if(Random.Range(0f,1f)>0.25f)
            {
                _currentAlpha+=Random.Range(-0.15f,0.10f);
            }
            _currentAlpha = Mathf.Clamp01(_currentAlpha);
            
            // Example: _currentAlpha 0.4 with _fullAlpha 0.8 gives a master alpha of 0.5.
            _masterAlpha = _currentAlpha/_fullAlpha;
             
            _outlineMaterial.SetFloat("_AlphaScale",_currentAlpha);
            _areaMaterial.SetFloat("_AlphaMaster",_masterAlpha);

            // This is an exact compare, which Clamp01 makes reachable once the value is pushed to
            // 0.
            if(_masterAlpha==0f)
            {
                DestroyArea();
            }
        }
        //this will turn the field back on and supersede _dead
        else if(_masterAlpha<1f)
        {
            _currentAlpha = Mathf.MoveTowards(_currentAlpha, _fullAlpha, delta*0.5f);
            if(Random.Range(0f,1f)>0.25f)
            {
                // The jitter is subtracted here, so it leans upward while fading in.
                _currentAlpha-=Random.Range(-0.15f,0.10f);
            }
            _currentAlpha = Mathf.Clamp01(_currentAlpha);
            
            _masterAlpha = _currentAlpha/_fullAlpha;

            _outlineMaterial.SetFloat("_AlphaScale",_currentAlpha);
            _areaMaterial.SetFloat("_AlphaMaster",_masterAlpha);
        }

        // _moveSpeed eases toward 1 or 0 over one second. It scales _time, so it slows the rod
        // bobbing.
        _moveSpeed = Mathf.MoveTowards(_moveSpeed,_turnedOn?1:0,delta);
        SetRodPos();
        //only the node facing us can do this
        if(!_inControl)
        {
            // Only the owning node animates the shared meshes and UVs. Other nodes only move their
            // rods.
            return;
        }

        //if we are supposed to have a bouncing effect, just update the size, no need to calculate any other normals or positions
        if(_nodes.Count>1)
        {
            UpdateSize();
        }

        // The offsets are kept within (-1, 1) by % so they never grow large. Texture wrapping
        // makes the result look the same.
        _uvOffset += _uvRoll*delta;
        _uvOffset2 += _uvRoll2*delta;
        _uvOffset.x %= 1f;
        _uvOffset.y %= 1f;
        _uvOffset2.x %= 1f;
        _uvOffset2.y %= 1f;

        _areaMaterial.SetTextureOffset ("_AlphaTex1", _uvOffset);
        _areaMaterial.SetTextureOffset ("_AlphaTex2", _uvOffset2);

        // The owner pushes its offsets around the loop, so every member holds the current values
        // if it takes over later.
        if(_pointToNode)
        {
            _pointToNode.SetUvValues(_uvOffset, _uvOffset2, this);
        }
    }

    private void SetUvValues(Vector2 uv1, Vector2 uv2, AntiGravityNode agn)
    {
        _uvOffset = uv1;
        _uvOffset2 = uv2;
        // Propagation stops at the node just before the owner, so each member is set once.
        if(agn!=_pointToNode && _pointToNode)
        {
            _pointToNode.SetUvValues(uv1,uv2, agn);
        }
    }

    private void BuildCollision(bool force)// this needs to happen every time. Since they are going to be in charge, it shouldn't matter, unless we move them.
    {
        // A node that is pointed at normally belongs to another node's field. Kill passes force to
        // rebuild from a neighbour.
        if(_pointingNode!=null && !force)
        {
            return;
        }

        //we need something to hold the audio
        if(_zoneAudio==null)
        {
            _zoneAudio = MM.Get._audioManager.PlaySound(_zoneSound, true, transform.position);
        }

        _inControl = true;
        CreateCollision();//creates the collision mesh
        CreateGraphics();//this one needs its own mesh
        CreateOutline();//this one needs its own mesh

        //add ourselves and find the next link in the chain
        if(_nodes==null)
        {
            _nodes = new List<AntiGravityNode>();
        }
        else
        {
            _nodes.Clear();
        }

        _nodes.Add(this);
        if(_pointToNode)
        {
            _pointToNode.GetChain(ref _nodes, this);
        }

        //if the list is less than 2 nodes, something is very, very wrong
        if(_nodes.Count<2)
        {
            // Fewer than two nodes cannot enclose a field, so zone audio is released and no mesh
            // data is built. The created objects stay empty.
            ReleaseZoneAudio();
            //release other nodes if they have it, this is terrible for waiting but its any easy clean up method
            if(_pointToNode)
            {
                _pointToNode.ReleaseZoneAudio();
            }
            else if(_pointingNode)
            {
                _pointingNode.ReleaseZoneAudio();
            }
            return;
        }

        //cache the nodes to an activationcontrol object if one is found. Not sure if this is good or not
        if(GetComponent<ActivationControl>()!=null)
        {
            GetComponent<ActivationControl>().AddLinks(_nodes);
        }

        //add up all of the positions so we can find the mid point
        Vector3 pos = Vector3.zero;

        foreach(AntiGravityNode agn in _nodes)
        {
            agn.SetRodPos();
            agn.LockZPos();
            pos+=agn.transform.position;
            //set up its quick reference point as well
            if(agn._pointToNode)
            {
                agn._pointToNode._pointingNode = agn;
            }
        }

        //find the mid point of all the nodes, no matter how many there are
        pos/=(float)_nodes.Count;
        _zoneAudio.transform.position = pos;

        // A two-node field uses the midpoint of the rod tips, 0.7 up, so the line sits between the
        // emitters.
        if(_nodes.Count==2)
        {
            pos = Vector3.Lerp(_nodes[0].transform.TransformPoint(new Vector3(0f,0.7f,0f)),
                               _nodes[1].transform.TransformPoint(new Vector3(0f,0.7f,0f)), 0.5f);
        }

        //we want to keep the uv offset constant, but allow the camera to reposition things
        if(_midPos==Vector3.zero)
        {
            _midPos = pos;
            foreach(AntiGravityNode agn in _nodes)
            {
                agn._midPos = _midPos;
            }
        }

        //we need to point everything in the middle, unless it has been forced not to
        if(!force)
        {
            // Nodes turn to face the centre only on the first build. A forced rebuild keeps their
            // orientations.
            foreach(AntiGravityNode agn in _nodes)
            {
                agn.transform.up = (pos - agn.transform.position).normalized;
            }
        }

        //with only two nodes, offset each end by 0.05 along the perpendicular to account for the line width
        Vector3[] points;
        if(_nodes.Count>2)
        {
            points = new Vector3[_nodes.Count];
            for(int i = 0; i<_nodes.Count; i++)
            {
                points[i] = _nodes[i].transform.TransformPoint(new Vector3(0f,0.7f,0f));
            }
        }
        else
        {
            // Two nodes become a thin quad 0.1 wide. The perpendicular is flipped per node so the
            // four points run in order around the quad.
            points = new Vector3[4];
            int prevNode = 0;
            Vector3 normCrossed = Vector3.Cross(Vector3.Normalize(_nodes[0].transform.TransformPoint(new Vector3(0f,0.7f,0f)) - _nodes[1].transform.TransformPoint(new Vector3(0f,0.7f,0f))), Vector3.forward);//perpendicular normal
            for(int i = 0; i<_nodes.Count*2; i+=2)
            {
                points[i] = _nodes[prevNode].transform.TransformPoint(new Vector3(0f,0.7f,0f)) + normCrossed*0.05f;
                points[i+1] = _nodes[prevNode].transform.TransformPoint(new Vector3(0f,0.7f,0f)) - normCrossed*0.05f;
                normCrossed = -normCrossed;
                prevNode++;
            }
        }

        _collisionObject.transform.position = pos;
        _graphics.transform.position = pos;
        _outline.transform.position = pos;

        Vector3[] _verts;
        int[] _tris;

        // The collision mesh has vertex 0 plus a pair per point, and one quad of 2 tris per edge
        // plus one cap tri per edge. Example: 3 points give 7 verts and (6+3)*3 = 27 indices.
        _verts = new Vector3[points.Length*2 + 1];
        _tris  = new int[(_verts.Length-1 + (_verts.Length-1)/2)*3];

        _verts[0] = Vector3.forward;
        _graphicsVerts = new Vector3[points.Length+1];
        Vector3[] _graphicsNorms = new Vector3[_graphicsVerts.Length];
        Vector2[] _graphicsUV    = new Vector2[_graphicsVerts.Length];
        int[] _graphicsTris = new int[_graphicsVerts.Length*3];
        Color[] _graphicsColors = new Color[_graphicsVerts.Length];

        //create the default normals
        for(int i = 0; i<_graphicsNorms.Length; i++)
        {
            _graphicsNorms[i] = -Vector3.forward;
        }

        //first gen the _graphics mesh
        _graphicsVerts[0] = Vector3.zero;
        _graphicsColors[0] = _areaColor;

        //the polys are going to need an extra point per triangle to create the line
        _outlineVerts = new Vector3[points.Length*3];
        Vector2[] _outlineUV    = new Vector2[_outlineVerts.Length];
        int[] _outlineTris = new int[_outlineVerts.Length*3];
        Color[] _outlineColors = new Color[_outlineVerts.Length];

        int prevV = 0;//easier to handle a moving index
        for(int i = 1; i<_verts.Length;i+=2)
        {
            // For each point, i is the near vertex at z -1, pulled back half a unit along the rod.
            // i+1 is 2 units deeper. For two nodes, prevV/2 maps the four points to their two
            // nodes.
            _verts[i] = points[prevV]-Vector3.forward-pos-_nodes[_nodes.Count>2?prevV:Mathf.FloorToInt(prevV*0.5f)]._rod.forward*0.5f;
            _verts[i+1] = _verts[i]+Vector3.forward*2f;
            prevV++;
        }

        //build the graphics vertices
        Vector2 mid = Vector2.zero;
        for(int i = 1; i<_graphicsVerts.Length; i++)
        {
            _graphicsVerts[i] = points[i-1]-pos;
            _graphicsColors[i] = _areaColor;
            // UVs come from world position around the fixed _midPos, scaled by uvScale and centred
            // on 0.5.
            _graphicsUV[i] = Vector2.one*0.5f+(Vector2)(points[i-1]-_midPos)*uvScale;
            mid+=_graphicsUV[i];
        }

        mid/=(float)(_graphicsVerts.Length-1);
        // The fan centre takes the average of the rim UVs.
        _graphicsUV[0] = mid;

        //now for the outline points, since we are going to need a lot more points
        prevV = 1;
        Color border = _outlineColor; border.a = 0;
        // Each corner gets three outline verts: the corner itself, and offsets of 0.5 along the
        // normals of the incoming and outgoing edges. The outer two are transparent, which gives a
        // soft edge.
        for(int i = 0; i<_outlineVerts.Length; i+=3)
        {
            int prev = prevV-1;
            int nxt  = prevV+1;
            // Neighbour indices wrap within 1..Length-1, skipping the centre vertex 0.
            if(prev<1)
            {
                prev = _graphicsVerts.Length-1;
            }
            if(nxt>_graphicsVerts.Length-1)
            {
                nxt = 1;
            }

            //is really the center
            _outlineVerts[i] = _graphicsVerts[prevV];
            //use our graphics normal
            Vector3 outNorm = Vector3.Cross(Vector3.Normalize(_graphicsVerts[prevV] - _graphicsVerts[prev]), Vector3.forward);
            _outlineVerts[i+1] = _outlineVerts[i]+outNorm*0.5f;
            outNorm = Vector3.Cross(Vector3.Normalize(_graphicsVerts[nxt] - _graphicsVerts[prevV]), Vector3.forward);
            _outlineVerts[i+2] = _outlineVerts[i]+outNorm*0.5f;
            
            _outlineColors[i] = _outlineColor;
            _outlineUV[i] = Vector2.zero;
            _outlineColors[i+1] = border;
            _outlineUV[i+1] = Vector2.one;
            _outlineColors[i+2] = border;
            _outlineUV[i+2] = Vector2.one;

            prevV++;
        }

        prevV = 0;
        for(int i = 0; i<points.Length; i++)
        {
            int offset = 0;
            // The last fan triangle wraps back to rim vertex 1. Example: with 3 points and 4
            // verts, i=2 gives (2+2+1)%4 = 1.
            if(i+2 > (_graphicsVerts.Length-1))
            {
                offset = 1;
            }
            _graphicsTris[prevV  ] = (i+2+offset)%_graphicsVerts.Length;
            _graphicsTris[prevV+1] = i+1;
            _graphicsTris[prevV+2] = 0;
            prevV+=3;
        }

        prevV = 0;
        // Per corner there are 9 indices: the corner wedge, then two triangles bridging to the
        // next corner's first two verts. The modulo closes the ring.
        for(int i = 0; i<points.Length*3; i+=3)
        {
            _outlineTris[prevV  ] = i+2;
            _outlineTris[prevV+1] = i+1;
            _outlineTris[prevV+2] = i;
            //PASS
            _outlineTris[prevV+3] = (i+3)%_outlineVerts.Length;
            _outlineTris[prevV+4] = i+2;
            _outlineTris[prevV+5] = i;
            //PASS2
            _outlineTris[prevV+6] = i+2;
            _outlineTris[prevV+7] = (i+3)%_outlineVerts.Length;
            _outlineTris[prevV+8] = (i+4)%_outlineVerts.Length;

            prevV+=9;
        }

        prevV = 0;
        // The side walls form one quad per edge between consecutive vertex pairs. The offset skips
        // vertex 0 when wrapping to the first pair.
        for(int i = 1; i<points.Length*2; i+=2)
        {
            int offset = 0;
            if(i+2 > (_verts.Length-1))
            {
                offset = 1;
            }
            _tris[prevV  ] = (i+2+offset)%_verts.Length;
            _tris[prevV+1] = i+1;
            _tris[prevV+2] = i;
            //PASS
            _tris[prevV+3] = i+1;
            _tris[prevV+4] = (i+2+offset)%_verts.Length;
            _tris[prevV+5] = (_tris[prevV]+1)%_verts.Length;
            prevV+=6;
        }

        // The cap is a fan from vertex 0 over the even, deeper vertices, wrapping the same way.
        for(int i = 0; i<points.Length*2; i+=2)
        {
            int offset = 0;
            if(i+4 > (_verts.Length-1))
            {
                offset = 1;
            }
            _tris[prevV  ] = (i+4+offset)%_verts.Length;
            _tris[prevV+1] = i+2;
            _tris[prevV+2] = 0;
            prevV+=3;
        }

        Mesh collisionMesh = new Mesh();

        collisionMesh.name = "CollisionMesh";
        collisionMesh.vertices = _verts;
        collisionMesh.triangles = _tris;
        
        // The collider uses the static shape, while the drawn meshes are resized each frame by
        // UpdateSize.
        _collisionObject.GetComponent<MeshCollider>().sharedMesh=collisionMesh;

        _graphicsMesh = new Mesh();
        _graphicsMesh.name = "GraphicsMesh";
        _graphicsMesh.vertices = _graphicsVerts;
        _graphicsMesh.normals = _graphicsNorms;
        _graphicsMesh.triangles = _graphicsTris;
        _graphicsMesh.colors = _graphicsColors;
        _graphicsMesh.uv = _graphicsUV;

        _graphics.GetComponent<MeshFilter>().mesh = _graphicsMesh;
        
        _outlineMesh = new Mesh();
        _outlineMesh.name = "OutlineMesh";
        _outlineMesh.vertices = _outlineVerts;
        _outlineMesh.triangles = _outlineTris;
        _outlineMesh.colors = _outlineColors;
        _outlineMesh.uv = _outlineUV;

        _outline.GetComponent<MeshFilter>().mesh = _outlineMesh;
        
        // Parenting happens after positioning, so the world positions set above are kept.
        _collisionObject.transform.parent = transform;
        _graphics.transform.parent = transform;
        _outline.transform.parent = transform;
        UpdateSize();

        //this allows them to continue their lifespan when splitting between colors
        _outlineMaterial.SetFloat("_AlphaScale",_currentAlpha);
        _areaMaterial.SetFloat("_AlphaMaster",_masterAlpha);
    }

    private void UpdateSize()
    {
        //despite being useless for an array of 2, i still need to copy the arrays even though they are really the same
        Vector3[] _graphicsArr = new Vector3[_graphicsVerts.Length];
        _graphicsVerts.CopyTo(_graphicsArr, 0);//the default points
        Vector3[] _outlineArr = new Vector3[_outlineVerts.Length];
        _outlineVerts.CopyTo(_outlineArr, 0);//the default points

        //count how far each rod has moved and push the vert by that amount
        int rod = 0;
        Vector3 gMid = Vector3.zero;

        for(int i = 1; i<_graphicsArr.Length; i++)
        {
            // Each rim vert moves by how far its rod is from 0.25 along the rod's forward,
            // following the bobbing emitter.
            _graphicsArr[i]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
            gMid += _graphicsArr[i];
            // With two nodes, each node owns two consecutive rim verts, so rod advances once per
            // pair.
            if(_nodes.Count==2)
            {
                _graphicsArr[i+1]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
                gMid += _graphicsArr[i];
                i++;
                if((i+1)%2==0)
                {
                    rod--;
                }
            }
            rod++;
        }
        gMid/=(float)(_graphicsArr.Length-1);
        _graphicsArr[0] = gMid;

        rod = 0;
        for(int i = 0; i<_outlineArr.Length; i+=3)
        {
            _outlineArr[i]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
            _outlineArr[i+1]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
            _outlineArr[i+2]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);

            // With two nodes, each node owns two corners of three outline verts, six verts per
            // node.
            if(_nodes.Count==2)
            {
                _outlineArr[i+3]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
                _outlineArr[i+4]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
                _outlineArr[i+5]-= _nodes[rod]._rod.forward*(0.25f-_nodes[rod]._rod.localPosition.z);
                i+=3;
                if(i%2==0)
                {
                    rod--;
                }
            }
            rod++;
        }

        _graphicsMesh.vertices = _graphicsArr;

        _outlineMesh.vertices = _outlineArr;
    }

    private void CreateCollision()
    {
        _collisionObject = new GameObject("_GravityCollision");
        // The field collides on the AntiGravity layer. The frozen, gravity-free rigidbody keeps it
        // fixed while still raising collision events.
        _collisionObject.layer = LayerMask.NameToLayer("AntiGravity");
        _collisionObject.AddComponent<MeshCollider>();
        CollisionBehavior cb = _collisionObject.AddComponent<CollisionBehavior>();
        _collisionObject.AddComponent<Rigidbody>();
        AntiGravityField ag = _collisionObject.AddComponent<AntiGravityField>();
        ag._swallowSound = _swallowSound;

        _collisionObject.rigidbody.useGravity = false;
        _collisionObject.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        cb._collideWithBeam = true;
        cb._collideWithGrape = false;
    }

    private void CreateOutline()
    {
        _outline = new GameObject("_GravityOutline");
        _outline.layer = LayerMask.NameToLayer("TransparentFX");
        _outline.AddComponent<MeshFilter>();
        _outline.AddComponent<MeshRenderer>();
        _outline.renderer.material = _outlineMaterial;
    }

    private void CreateGraphics()
    {
        _graphics = new GameObject("_GravityGraphics");
        _graphics.layer = LayerMask.NameToLayer("TransparentFX");
        _graphics.AddComponent<MeshFilter>();
        _graphics.AddComponent<MeshRenderer>();
        _graphics.renderer.material = _areaMaterial;
    }

    public override void TakeDamage(Damage damage)
    {
        // Spike damage is ignored, so nodes only break from other damage types.
        if(damage._type != Damage.DamageFlags.Spike)
        {
            base.TakeDamage(damage);
        }
    }

    public override void Kill()
    { 
        // This guards against killing twice. It also means a node that is currently fading out as
        // a field cannot be killed.
        if( _dead )
            return;

        //spawn bits
        if (_despawnEffect)
        {
            GameObject go = (GameObject)Instantiate(_despawnEffect, _aabb._position, Quaternion.identity);
            go.transform.parent = this.transform.parent;
        }

        MM.Get._audioManager.PlaySound(_deathSound, false, transform.position);

        //set to dead so that we trigger the visual stuff
        _dead = true;
        // The visible node is hidden, not destroyed. DestroyArea removes the object after any
        // field it owns has faded.
        _graphicsBase.SetActiveRecursively(false);//turn off the base mesh and collider

        if(_pointingNode && _pointToNode)//make node points previous to this
        {
            //destroy links from senders point
            _pointToNode.DestroyPrevious(this, ref _zoneAudio);
            // The dead node is spliced out, so the neighbours now link directly.
            _pointingNode._pointToNode = _pointToNode;
            _pointToNode._pointingNode = _pointingNode;
            //one plus needs to rebuild
            if(_pointToNode._collisionObject==null)
            {
                _pointToNode._zoneAudio = _zoneAudio;
                _pointToNode.BuildCollision(true);
                _pointToNode._currentAlpha  = 0f;
                _pointToNode._masterAlpha  = 0f;
            }
            else if(_pointingNode._collisionObject==null)
            {
                _pointingNode._zoneAudio = _zoneAudio;
                _pointingNode.BuildCollision(true);
                _pointingNode._currentAlpha  = 0f;
                _pointingNode._masterAlpha  = 0f;
            }
        }

        if(_idleAudio)
        {
            AudioObject.Release(ref _idleAudio);//release the idle sound before that air shoots out, just an audio clean up since we cleaned the zone trigger
        }
    }

    public void ReleaseZoneAudio()
    {
        // The release is skipped when nothing is held, so calling this repeatedly from several
        // nodes is harmless.
        if(_zoneAudio)
        {
            AudioObject.Release(ref _zoneAudio);
        }
    }

    //not really needed
    public override void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args) {}
}
