/*
 * Draws an editor marker at this object's position, an icon plus a three-unit yellow line pointing
 * down, but only while the editor's navigation layer is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NavigationNode : MonoBehaviour
{
	void OnDrawGizmos()
	{
		if(EditorInterface.Get._layerNavigation == false)
			return;

		Gizmos.DrawIcon(transform.position, "navigationNode.png");
		Color oldColor = Gizmos.color;
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, transform.position + Vector3.down * 3);
		Gizmos.color = oldColor;
	}
	
	void Update()
	{
	}
}
