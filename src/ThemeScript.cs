/*
 * Edits a theme's tile children: it keeps a cached list of tile objects and finds or creates two
 * child containers, "Combined" for merged objects and "Stored" for groups of original tiles. Row
 * and group combining merge tile meshes into pivot-local space, clone the pivot under Combined
 * with a unique Combine<n> name and attach box or mesh colliders chosen by Options or tile type.
 * RemoveCombined and RemoveAllCombined move Stored children back under the theme, reactivate them
 * and destroy the merged objects. ReplaceTile swaps meshes and materials from tileSet, and the
 * gravity-proof property adds or removes GravityProof components on the tiles. Most operations end
 * with LoadTiles so the cached list matches the hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ThemeScript : MonoBehaviour
{
    /// <summary>
    /// Cached list of direct child tiles that have a MeshFilter. LoadTiles rebuilds it after every
    /// combine or uncombine, and Tiles() fills it when it is null.
    /// </summary>
    [SerializeField]
    public List<GameObject> tiles;
    [SerializeField, HideInInspector]
    public GameObject tileSet;
    public Material material;
    public AudioEnvironment.Type _audioEnvironmentType;

    //ts hackz
    private static List<string> triangleList;
    [SerializeField, HideInInspector]
    public bool _isGravityBeamProof;
    [HideInInspector]
    public float test = 1.5f;
    public Vector3 pickBox = new Vector3(0.6f, 0.6f, 50f);
    /// <summary>
    /// Tile spacing for CreateCombineDataRow. Both the neighbour search radius and the step to the
    /// next expected tile position scale with it.
    /// </summary>
    public float _scale = 1f;

    #region Options
    /// <summary>
    /// Collision option passed to CombineGroup. It is compared by value (type plus payload), so
    /// AddCollision can match an option against fresh CollisionBox() or CollisionMesh() results
    /// with Equals.
    /// </summary>
    public class Options
    {
        public enum Type
        {
            COLLISION_BOX,
            COLLISION_MESH
        }
        Type type;
        object value;

        public Options(Type type, object value)
        {
            this.type = type;
            this.value = value;
        }
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if ((object)obj == null)
                return false;

            // If parameter cannot be cast to Options return false.
            Options p = obj as Options;
            if ((object)p == null)
                return false;

            // object.Equals compares boxed payloads by value, so two separately boxed 0 ints count
            // as equal.
            return (type == p.type) && (object.Equals(value, p.value));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    };
    public static Options CollisionBox()
    {
        // Both factories use payload 0, so options from them differ only by type.
        return new Options(Options.Type.COLLISION_BOX, 0);
    }
    public static Options CollisionMesh()
    {
        return new Options(Options.Type.COLLISION_MESH, 0);
    }
    #endregion

    /// <summary>
    /// Setting true also forces the audio environment to GRAVITY_PROOF, while setting false leaves
    /// the audio type unchanged. Each non-null tile then gets a GravityProof component with beam,
    /// grape and devour flags on, or has an existing one removed, to match the new value.
    /// </summary>
    public bool _gravityBeamProof
    {
        get { return _isGravityBeamProof; }
        set
        {
            _isGravityBeamProof = value;
            if (value)
                _audioEnvironmentType = AudioEnvironment.Type.GRAVITY_PROOF;
            foreach (var tile in tiles)
            {
                if (tile == null)
                    continue;
                var beamComp = tile.GetComponent<GravityProof>();
                if (_isGravityBeamProof && beamComp == null)
                {
                    beamComp = tile.AddComponent<GravityProof>();
                    beamComp._collideWithBeam = true;
                    beamComp._collideWithGrape = true;
                    beamComp._devourBeam = true;
                }
                else if (!_isGravityBeamProof && beamComp != null)
                {
                    // DestroyImmediate removes the component at once, which also works in edit
                    // mode, where deferred Destroy is not allowed.
                    DestroyImmediate(beamComp);
                }
            }
        }
    }

    #region Combined
    private GameObject _sCombinedObj;
    /// <summary>
    /// Finds or creates the "Combined" child that holds merged objects. The cached reference is
    /// resolved again after the object is destroyed, because a destroyed Unity object compares
    /// equal to null.
    /// </summary>
    public GameObject combinedObj
    {
        get
        {
            if (_sCombinedObj == null)
            {
                Transform t = transform.FindChild("Combined");
                if (t == null)
                {
                    _sCombinedObj = new GameObject("Combined");
                    _sCombinedObj.transform.parent = transform;
                }
                else
                {
                    _sCombinedObj = t.gameObject;
                }
            }
            return _sCombinedObj;
        }
    }
	#endregion

    #region Stored
    private GameObject _sStoredObj;
    /// <summary>
    /// Same find-or-create pattern for "Stored". Its Combine&lt;n&gt; children are expected to hold
    /// the original tiles of the merged object with the same name.
    /// </summary>
    public GameObject storedObj {
        get {
            if (_sStoredObj == null) {
                Transform t = transform.FindChild("Stored");
                if (t == null) {
                    _sStoredObj = new GameObject("Stored");
                    _sStoredObj.transform.parent = transform;
                }
                else {
                    _sStoredObj = t.gameObject;
                }
            }
            return _sStoredObj;
        }
    }
	#endregion

	#region Tiles
	/// <summary>
	/// Returns direct children that have a MeshFilter and skips the two containers. Inactive
	/// children are included, and only one level of the hierarchy is visited.
	/// </summary>
	public List<GameObject> GetActiveTiles()
	{
		List<GameObject> inactiveTiles = new List<GameObject>();
		foreach (Transform t in transform)
		{
			if (t.name == "Combined" || t.name == "Stored")
				continue;
			if (t.GetComponent<MeshFilter>())
			{
				inactiveTiles.Add(t.gameObject);
			}
		}
		return inactiveTiles;
    }

    /// <summary>
    /// Reloads only when the list is null; an empty list is returned as it is.
    /// </summary>
    public List<GameObject> Tiles()
    {
		if(tiles == null)
		{
			LoadTiles();
		}
		return tiles;
    }
	#endregion

    /// <summary>
    /// Returns one past the highest Combine number found under Combined. For example, children
    /// Combine2 and Combine7 give Combine8, and no matches give Combine1. Regex.Match also finds
    /// the pattern inside longer names.
    /// </summary>
    public string GetUniqueName()
    {
        int maxN = 0;
        foreach (Transform child in combinedObj.transform)
        {
            Match match = Regex.Match(child.name, @"Combine(\d+)");
            if(match.Groups[1].Success)
            {
                int n = System.Convert.ToInt32(match.Groups[1].Value);
                if(maxN < n)
                {
                    maxN = n;
                }
            }
            else
            {
                Debug.Log("No capture on " + child.name);
            }
        }
        return string.Format("Combine" + (maxN+1));
    }

    public void LoadTiles()
    {
		tiles = GetActiveTiles();
    }

    /// <summary>
    /// A tile qualifies only if its name has no Combine&lt;n&gt; pattern, its parent is not the
    /// Combined container and it has no Collider. The upward walk stops at the first ThemeScript or
    /// at the root.
    /// </summary>
    public static bool CanCombine(GameObject obj)
    {
        bool canCombine = true;
        Match match = Regex.Match(obj.name, @"Combine(\d+)");
        if (match.Success)
            canCombine = false;

        Transform p = obj.transform;
        while (p.parent != null)
        {
            ThemeScript ts = p.GetComponent<ThemeScript>();
            if (ts != null)
                break;
            p = p.parent;
        }
        if (p == null)
            canCombine = false;

        Transform parent = obj.transform.parent;
        if (parent && parent.name == "Combined")
            canCombine = false;

        if (obj.GetComponent<Collider>() != null)
            canCombine = false;

        return canCombine;
    }

    private bool isTriangle(GameObject obj) //ts hackz
    {
        if (triangleList == null) {
            triangleList = new List<string>();
            triangleList.Add("g5t06"); //triangle above main level
            triangleList.Add("g5t05"); //bucket triangle

            //Landing Site
            triangleList.Add("g4t17");
            triangleList.Add("g4t16");

            //Gravity
            triangleList.Add("g4t13");
            triangleList.Add("g4t14");
            triangleList.Add("g4t15");
            triangleList.Add("g4t16");
            triangleList.Add("g4t17");
            triangleList.Add("g4t18");
            triangleList.Add("g4t19");
        }

        foreach (string i in triangleList)
            if (obj.name == i)
                return true;

        return false;
    }

    public static bool CanReplace(GameObject obj)
    {
        return CanCombine(obj);
    }

    /// <summary>
    /// Looks up tileName as a direct child of tileSet, then copies its shared mesh and name onto
    /// obj and its shared materials onto obj's renderer. Because obj is renamed first, the triangle
    /// test checks the new name. A match retags the node as TRIANGLE, while a non-matching
    /// replacement keeps the old tileType.
    /// </summary>
    public void ReplaceTile(GameObject obj, string tileName)
    {
        if (CanReplace(obj))
        {
            Transform foundTile = tileSet.transform.FindChild(tileName);
            if (foundTile)
            {
                var mfil = foundTile.GetComponent<MeshFilter>();
                var mesh = obj.GetComponent<MeshFilter>();
                if(mfil && mesh) {
                    mesh.sharedMesh = mfil.sharedMesh;
                    mesh.gameObject.name = mfil.gameObject.name;

                    Debug.Log("Is " + obj.name + " Triangle: " + isTriangle(obj));
                    if (isTriangle(obj))
                    {
                        ThemeNodeScript tns = obj.GetComponent<ThemeNodeScript>();
                        tns.tileType = ThemeNodeScript.TileType.TRIANGLE;
                    }
                }

                var mRend = foundTile.GetComponent<MeshRenderer>();
                var rend = obj.GetComponent<MeshRenderer>();
                if(mRend && rend) {
                    rend.sharedMaterials = mRend.sharedMaterials;
                }
            }
        }
    }

    /// <summary>
    /// Merges every given tile into one object regardless of adjacency, then refreshes the tile
    /// cache.
    /// </summary>
    public GameObject CombineGroup(List<GameObject> objects, params Options[] options)
    {
		var combinedObj = CreateCombineDataGroup(objects, options);
        LoadTiles();
		return combinedObj;
    }

    public List<GameObject> CombineAllRows()
    {
		List<GameObject> activeTiles = GetActiveTiles();
        return CombineRows(activeTiles);
    }

    /// <summary>
    /// Sorts the caller's list by x in place and then empties it: each CreateCombineDataRow call
    /// removes at least one tile, and the loop ends when none are left. Calls that produce no
    /// object add nothing to the result.
    /// </summary>
    public List<GameObject> CombineRows(List<GameObject> objects)
    {
        objects.Sort(CompareRow);
        var list = new List<GameObject>();
        while (0 < objects.Count)
        {
            var combObj = CreateCombineDataRow(objects);
            if(combObj)
                list.Add(combObj);
        }
        LoadTiles();
        return list;
    }

    /// <summary>
    /// For each Combine&lt;n&gt; object under a theme's Combined container, moves the children of
    /// the same-named Stored group back under that theme, reactivates them and returns them.
    /// Destruction is delayed until after the scan so the input entries stay valid. A combined
    /// object whose stored group is missing or empty is left in place.
    /// </summary>
    public static List<GameObject> RemoveCombined(List<GameObject> objects)
    {
        List<GameObject> deleteList = new List<GameObject>();
        List<ThemeScript> themes = new List<ThemeScript>();
        var list = new List<GameObject>();
        for (int i = objects.Count - 1; 0 <= i; i--)
        {
            var tile = objects[i];
            Match match = Regex.Match(tile.name, @"Combine(\d+)");
            if (match.Success)
            {
                var combObj = tile.transform.parent;
                if (combObj && combObj.name == "Combined")
                {
                    var parentTheme = combObj.parent;
                    if (parentTheme)
                    {
                        ThemeScript theme = parentTheme.GetComponent<ThemeScript>();
                        if (theme != null)
                        {
                            var storedObjs = theme.storedObj.transform.FindChild(tile.name);
                            if (storedObjs && 0 < storedObjs.GetChildCount())
                            {
                                for (int j = storedObjs.GetChildCount() - 1; 0 <= j; j--)
                                {
                                    list.Add(storedObjs.GetChild(j).gameObject);
                                    storedObjs.GetChild(j).gameObject.active = true;
                                    storedObjs.GetChild(j).parent = parentTheme.transform;
                                }
                                deleteList.Add(storedObjs.gameObject);
                                deleteList.Add(tile);
                                themes.Add(theme);
                            }
                        }
                    }
                }
            }
        }
        foreach (var comb in deleteList)
        {
            DestroyImmediate(comb);
        }
        foreach (var theme in themes)
        {
            theme.LoadTiles();
        }
        return list;
    }

    public void RemoveAllCombined()
    {
        var storedTf = storedObj.transform;
        // Iterates backwards because reparenting removes children from storedTf and would shift
        // forward indices. Combine<n> groups are unpacked and destroyed, and any other child is
        // moved back directly.
        for (int i = storedTf.GetChildCount() - 1; 0 <= i; i--)
        {
            var comb = storedTf.GetChild(i);
            Match match = Regex.Match(comb.name, @"Combine(\d+)");
            if (match.Success)
            {
                for (int j = comb.GetChildCount() - 1; 0 <= j; j--)
                {
                    comb.GetChild(j).gameObject.active = true;
                    comb.GetChild(j).parent = this.transform;
                }
                DestroyImmediate(comb.gameObject);
            }
            else
            {
                comb.gameObject.active = true;
                comb.parent = this.transform;
            }
        }
        var combTf = combinedObj.transform;
        for (int i = combTf.GetChildCount() - 1; 0 <= i; i--)
        {
            var comb = combTf.GetChild(i);
            DestroyImmediate(comb.gameObject);
        }
        LoadTiles();
    }

    /// <summary>
    /// Uses the cached tiles list, so it depends on LoadTiles having run after the hierarchy
    /// changed.
    /// </summary>
    public void ApplyMaterial()
    {
      foreach(var go in tiles)
        go.renderer.material = this.material;
    }

    /// <summary>
    /// Requires each tile's name to exist as a direct child of activeGO. Copies that child's mesh
    /// onto the tile with the same name.
    /// </summary>
    public void RepairMeshes(GameObject activeGO)
    {
        foreach (var go in tiles)
        {
            var aGo = activeGO.transform.Find(go.name).gameObject;
            go.GetComponent<MeshFilter>().mesh = aGo.GetComponent<MeshFilter>().mesh;
        }
    }

    #region alg
    /// <summary>
	/// Awake this instance.
	/// </summary>
    void Awake()
    {
    }
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
    {
    }

    /// <summary>
    /// Orders by world x only. Tiles at equal x in different rows compare equal, and List.Sort does
    /// not keep their relative order.
    /// </summary>
    private int CompareRow(GameObject a, GameObject b)
    {
        if (a.transform.position.x < b.transform.position.x)
        {
            return -1;
        }
        else if (a.transform.position.x > b.transform.position.x)
        {
            return 1;
        }
        return 0;
    }

    private int CompareColumn(GameObject a, GameObject b)
    {
        if (a.transform.position.y < b.transform.position.y)
        {
            return -1;
        }
        else if (a.transform.position.y > b.transform.position.y)
        {
            return 1;
        }
        return 0;
    }

    private Vector3 FindBottomLeft(List<GameObject> tiles)
    {
        Vector3 bottomLeft = new Vector3(0.0f, 0.0f, 0.0f);
        foreach (GameObject tile in tiles)
        {
            if (tile.transform.localPosition.x < bottomLeft.x)
            {
                bottomLeft.x = tile.transform.localPosition.x;
            }
            if (tile.transform.localPosition.y < bottomLeft.y)
            {
                bottomLeft.y = tile.transform.localPosition.y;
            }
        }
        return bottomLeft;
    }

    /// <summary>
    /// After sorting by x, the first tile becomes the pivot. Each mesh is placed in the pivot's
    /// local space (pivot localToWorld inverse times tile localToWorld), so the clone made at the
    /// pivot's pose draws every tile where it stood. Empty input returns null.
    /// </summary>
    private GameObject CreateCombineDataGroup(List<GameObject> tiles, params Options[] options)
    {
        tiles.Sort(CompareRow);
        if (0 < tiles.Count)
        {
            GameObject origObject = tiles[0];
            CombineInstance[] combine = new CombineInstance[tiles.Count];
            int i = 0;
            foreach (GameObject tile in tiles)
            {
                MeshFilter filter = tile.GetComponent<MeshFilter>();
                combine[i].mesh = filter.sharedMesh;
                combine[i].transform = origObject.transform.localToWorldMatrix.inverse * tile.transform.localToWorldMatrix;
                i++;
            }

            Mesh mesh = new Mesh();
            mesh.CombineMeshes(combine);
            mesh.Optimize();
            mesh.RecalculateBounds();
            string name = GetUniqueName();
            GameObject comb = CreateObject(name, origObject, mesh);
            // Passes the pivot's original name, which AddCollision uses to choose a triangle
            // collision mesh.
            AddCollision(origObject.name, comb, options);
            HideObjects(name, tiles);

			return comb;
        }
        return null;
    }
    /// <summary>
    /// Walks right from the first tile. A tile close to the expected position joins the run and
    /// moves the expected position one tile width along x. Tiles with a Box or Mesh collider, tiles
    /// that are inactive or named Combined, and tiles whose filter has no mesh are dropped from the
    /// input along the way.
    /// </summary>
    private GameObject CreateCombineDataRow(List<GameObject> tiles)
    {
        GameObject newGO = null;
        if(tiles.Count == 0) {
            return newGO;
        }
        GameObject origObject = tiles[0];
        Vector3 myPos = origObject.transform.position;
        List<GameObject> list = new List<GameObject>();
        List<GameObject> deleteList = new List<GameObject>();
        bool sameRow = true;
        // The pass repeats while it still finds a neighbour, so a tile that sits earlier in list
        // order than the position it matches is still picked up on a later pass.
        while (sameRow)
        {
            sameRow = false;

            foreach (GameObject tile in tiles)
            {
                if (tile && tile.GetComponent<BoxCollider>() != null)
                {
                    deleteList.Add(tile);
                    continue;
                }
                else if (tile && tile.GetComponent<MeshCollider>() != null)
                {
                    deleteList.Add(tile);
                    continue;
                }
                if (tile)
                {
                    if (tile.active == false || tile.name == "Combined")
                    {
                        deleteList.Add(tile);
                        continue;
                    }
                }
                Mesh mesh = tile.GetComponent<MeshFilter>().sharedMesh;
                if (mesh == null)
                {
                    deleteList.Add(tile);
                    continue;
                }
                var toTile = (tile.transform.position - myPos);
                // The radius is (1 - 0.1*_scale)*_scale. With _scale 1 this is 0.9, so tiles at x
                // 0, 1 and 2 chain together, while a tile at x 3.5 after them ends the run.
                if(toTile.magnitude < (1.0 - 0.1 * _scale) * _scale) {
                    sameRow = true;
                    myPos += (new Vector3(1, 0, 0) * _scale);
                    ThemeNodeScript tns = tile.GetComponent<ThemeNodeScript>();
                    // Only non-triangle tiles with a ThemeNodeScript are merged and removed. A
                    // triangle, or a tile without the script, still moves the expected position
                    // forward but stays in the input.
                    if (tns && tns.tileType != ThemeNodeScript.TileType.TRIANGLE)
					{
                        list.Add(tile);
                        deleteList.Add(tile);
                    }
                }
            }
        }
        if (0 < list.Count)
        {
            list.Sort(CompareRow);
            GameObject newOrigObject = list[0];
            CombineInstance[] combine = new CombineInstance[list.Count];
            int i = 0;
            foreach (GameObject tile in list)
            {
                MeshFilter filter = tile.GetComponent<MeshFilter>();
                combine[i].mesh = filter.sharedMesh;
                combine[i].transform = list[0].transform.localToWorldMatrix.inverse * tile.transform.localToWorldMatrix;
                i++;
            }
            Mesh mesh = new Mesh();
            mesh.CombineMeshes(combine);
            mesh.RecalculateBounds();
            string name = GetUniqueName();
            // The box is sized tile count by 3 by 1, and AddCollision centres it at count/2 - 0.5
            // along x so it spans the run from the pivot. For example, 4 tiles give centre x 1.5
            // and width 4, covering -0.5 to 3.5 in pivot space.
            newGO = CreateCollsionObject(name, newOrigObject, mesh, new Vector3(list.Count, 3.0f, 1.0f));
            HideObjects(name, list);
        }
        else
        {
            // Nothing merged, so the first tile, unless it was skipped above, gets a collision-only
            // object of its own. Removing it keeps the caller's loop making progress.
            string name = GetUniqueName();
            if (!deleteList.Contains(origObject))
                newGO = CreateCollsionObject(name, origObject, null);
            list.Add(origObject);
            HideObjects(name, list);
            tiles.RemoveAt(0);
        }
        // Removing used and rejected tiles from the caller's list is what moves CombineRows' loop
        // forward.
        foreach (GameObject obj in deleteList)
        {
            tiles.Remove(obj);
        }

        return newGO;
    }
    void HideObjects(string name, List<GameObject> gObjs)
    {
    }

    /// <summary>
    /// Clones instObject with all its components at the same world pose under Combined. When a mesh
    /// is given, it replaces the clone's shared mesh.
    /// </summary>
    private GameObject CreateObject(string name, GameObject instObject, Mesh mesh)
    {
        GameObject go = (GameObject)GameObject.Instantiate(instObject);
        go.active = true;
        go.transform.position = instObject.transform.position;
        go.transform.rotation = instObject.transform.rotation;
        go.transform.parent = combinedObj.transform;
        go.name = name;
        if (mesh != null)
        {
            go.transform.GetComponent<MeshFilter>().sharedMesh = mesh;
        }
        return go;
    }

    private void AddCollision(string name, GameObject obj, params Options[] options)
    {
        AddCollision(name, obj, Vector3.zero, options);
    }
    /// <summary>
    /// With options, each CollisionBox adds a BoxCollider rounded to whole units and each
    /// CollisionMesh adds a MeshCollider, using a tileSet collision mesh chosen by name for
    /// triangle nodes. Without options, triangles get a mesh collider the same way, and other tiles
    /// get a box. That box is rounded with depth 1 when size is zero, or takes the given size with
    /// its centre shifted along x.
    /// </summary>
    private void AddCollision(string name, GameObject obj, Vector3 size, params Options[] options)
    {
        foreach (var opt in options)
        {
            if(opt.Equals(CollisionBox()))
            {
                var box = obj.AddComponent<BoxCollider>();
                // Rounds each auto-fitted box dimension to the nearest integer, e.g. 2.6 becomes 3
                // and 2.4 becomes 2.
                box.size = new Vector3(Mathf.Floor(box.size.x + 0.5f), Mathf.Floor(box.size.y + 0.5f), Mathf.Floor(box.size.z + 0.5f));
            }
            if (opt.Equals(CollisionMesh()))
            {
                if (obj.GetComponent<ThemeNodeScript>().tileType == ThemeNodeScript.TileType.TRIANGLE)
                {
                    Transform t = null;

                    if (name == "g5t06")
                        t = tileSet.transform.Find("col01");
                    if (name == "g5t05")
                        t = tileSet.transform.Find("col02");

                    if (name == "g4t13")
                        t = tileSet.transform.Find("col03");

                    if (name == "g4t14")
                        t = tileSet.transform.Find("col04");

                    if (name == "g4t18")
                        t = tileSet.transform.Find("col01");

                    if (name == "g4t19")
                        t = tileSet.transform.Find("col02");

                    // When no name matched, the MeshCollider is added without a mesh being
                    // assigned here.
                    if (t) {
                        var mC = obj.AddComponent<MeshCollider>();
                        mC.sharedMesh = t.GetComponent<MeshFilter>().sharedMesh;
                    }
                    else {
                        var mC = obj.AddComponent<MeshCollider>();
                    }
                }
                else
                {
                    var mC = obj.AddComponent<MeshCollider>();
                }
            }
        }
        if (options.Length == 0)
        {
            ThemeNodeScript tns = obj.GetComponent<ThemeNodeScript>();
            if (tns && tns.tileType == ThemeNodeScript.TileType.TRIANGLE)
            {
                if (obj.GetComponent<ThemeNodeScript>().tileType == ThemeNodeScript.TileType.TRIANGLE) //ts hackz
                {
                    Transform t = null;

                    if (name == "g5t06")
                        t = tileSet.transform.Find("col01");
                    if (name == "g5t05")
                        t = tileSet.transform.Find("col02");

                    if (name == "g4t13")
                        t = tileSet.transform.Find("col03");

                    if (name == "g4t14")
                        t = tileSet.transform.Find("col04");

                    if (name == "g4t18")
                        t = tileSet.transform.Find("col01");

                    if (name == "g4t19")
                        t = tileSet.transform.Find("col02");

                    if (t) {
                        var mC = obj.AddComponent<MeshCollider>();
                        mC.sharedMesh = t.GetComponent<MeshFilter>().sharedMesh;
                    }
                    else {
                        var mC = obj.AddComponent<MeshCollider>();
                    }
                }
                else
                {
                    var mC = obj.AddComponent<MeshCollider>();
                }
            }
            else
            {
                var box = obj.AddComponent<BoxCollider>();
                if (size == Vector3.zero)
                {
                    // Depth is fixed at 1, while width and height are rounded to whole units.
                    box.size = new Vector3(Mathf.Floor(box.size.x + 0.5f), Mathf.Floor(box.size.y + 0.5f), Mathf.Floor( 1.0f ));
                }
                else
                {
                    box.center = new Vector3(size.x / 2.0f - 0.5f, 0.0f, 0.0f);
                    box.size = size;
                }
            }
        }
    }



    /// <summary>
    /// Produces a collider-only object: the clone gets its collision through the no-options path,
    /// then loses its MeshFilter and MeshRenderer so nothing is drawn.
    /// </summary>
    private GameObject CreateCollsionObject(string name, GameObject instObject, Mesh mesh)
    {
        return CreateCollsionObject(name, instObject, mesh, Vector3.zero);
    }
    private GameObject CreateCollsionObject(string name, GameObject instObject, Mesh mesh, Vector3 size)
    {
        GameObject comb = CreateObject(name, instObject, mesh);
        // Collision is added while the mesh components still exist, since a new BoxCollider sizes
        // itself from the object's mesh bounds, and the rounding in AddCollision starts from that
        // size.
        AddCollision(instObject.name, comb, size);
        DestroyImmediate(comb.GetComponent<MeshFilter>());
        DestroyImmediate(comb.GetComponent<MeshRenderer>());
        return comb;
    }

    private void RemoveCollisionData(GameObject tile)
    {
        BoxCollider box = tile.GetComponent<BoxCollider>();
        if(box) {
            DestroyImmediate(box);
        }
    }
	#endregion
}
