/*
 * Turns this object each frame to face the current camera, using _upVector as up; it does nothing
 * while no camera is returned.
 */
using UnityEngine;

public class LookAtScript : MonoBehaviour
{
	public Vector3 _upVector = Vector3.up;

	private void Update()
	{
		ICameraBase currentCamera = MM.Get._cameraManager.GetCurrentCamera();
		if ((bool)(currentCamera as Object))
		{
			base.transform.LookAt(((Component)currentCamera).transform.position, _upVector);
		}
	}
}
