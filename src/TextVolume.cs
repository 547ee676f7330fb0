/*
 * Shows a screen text while any player stands inside this object's scaled box. A static owner lets
 * only one volume show text at a time, and the owner places the text at its world position
 * converted to the current camera's viewport.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextVolume : MonoBehaviour {

	public string _text;
	public Vector3 _offset;

	static TextVolume _owner;

	GUIText _guiText;

	// Use this for initialization
	void Start () {
	
		// Every instance clears the shared owner on Start.
		_owner = null;
		// '#' in the authored text becomes a line break.
		_text = _text.Replace ("#", "\n");

		_guiText = transform.FindChild("Text").GetComponent<GUIText>();
		_guiText.gameObject.layer = LayerMask.NameToLayer("TransparentFX");
	}

	void OnDrawGizmos() {

		if (EditorInterface.Get._layerGameplay){
			Gizmos.DrawIcon(transform.position, "text.png");
		}
	}

	// Update is called once per frame
	void Update () {
	
		// Check if anyone is near.
		bool playerActive = false;
		foreach (PlayerBase player in MM.Get._playerManager.GetPlayers()){

			Vector3 halfScale = transform.localScale/2;
			Vector3 playerPos = player.transform.position - transform.position;
			playerPos.x = Mathf.Abs(playerPos.x);
			playerPos.y = Mathf.Abs(playerPos.y);
			playerPos.z = Mathf.Abs(playerPos.z);

			// The test is an axis-aligned box check against half the local scale, ignoring
			// rotation. Example: scale (4,2,2) and offset (1.5,-0.9,0) is inside.
			if (playerPos.x < halfScale.x && playerPos.y < halfScale.y && playerPos.z < halfScale.z){
			
				playerActive = true;
			}
		}

		// Set text
		if (_owner == null && playerActive){
		
			_guiText.text = _text;
			_owner = this;
		}
		else if (_owner == this && !playerActive){

			_guiText.text = string.Empty;
			_owner = null;
		}

		if (_owner == this){
		
			// GUIText positions are in viewport space, so the world point is converted by the
			// current camera.
			_guiText.transform.position = MM.Get._cameraManager.GetCurrentCamera().camera.WorldToViewportPoint(transform.position + _offset);
		}


	}
}
