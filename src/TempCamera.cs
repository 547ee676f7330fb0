using UnityEngine;

public class TempCamera : MonoBehaviour {

	public Vector3 _min;
	public Vector3 _max;

	public GameObject _target;

	public Camera _sceneCamera;

	public bool _fogEnabled;
	public Color _fogColor;
	public float _fogDensity;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// Set fog
		RenderSettings.fog = _fogEnabled;
		if (_fogEnabled){
			RenderSettings.fogColor = _fogColor;
			RenderSettings.fogDensity = _fogDensity;
		}

	}

	/// <summary>
	/// Renders the extra scene camera just before this camera draws.
	/// </summary>
	void OnPreRender(){
		_sceneCamera.Render();
	}
	
	void LateUpdate(){

		// Move camera with target

		Vector3 newC = _target.transform.position + new Vector3(0, 1, -22);
		newC.x = Mathf.Clamp(newC.x, _min.x, _max.x);
		newC.y = Mathf.Clamp(newC.y, _min.y, _max.y);
		transform.position = newC;
	}

}
