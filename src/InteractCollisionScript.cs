/*
 * Draws editor gizmos for an interaction volume: an icon at its position, plus a wire box sized by
 * its x and y scale with a depth of 3 when selected.
 */
using UnityEngine;

public class InteractCollisionScript : MonoBehaviour {
	void OnDrawGizmos() {
		Gizmos.DrawIcon(transform.position, "Light Gizmo.tiff");
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireCube(transform.position, new Vector3(transform.localScale.x, transform.localScale.y, 3));
	}

	void Update() {
	
		if (EditorInterface.Get._layerCollision){
		
		}
	}
}
