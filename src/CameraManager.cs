/*
 * Tracks the active camera and, through a GUI hook registered in Initialize and freed in
 * OnDestroy, draws on each GUI pass either that camera's vignette or a solid background fill over
 * the whole screen.
 */
using UnityEngine;
public class CameraManager : StaticManager
{
public CameraManager()
{
}
public override void Initialize()
{
MM.Get.RegisterGUIHook(-100, new MM.BasicDelegate(OnGUI));
}
public void SetCameraEnabled(bool enabled)
{
_cameraEnabled = enabled;
}
public bool GetCameraEnabled()
{
return _cameraEnabled;
}
public CameraBase GetCurrentCamera()
{
if (_mainCamera != null)
{
return _mainCamera;
}
return null;
}
public override void Reset()
{
_mainCamera = null;
_cameraEnabled = false;
}
public void OnGUI()
{
// RenderCamera runs only when the camera is enabled and set, and a false result also falls back to
// the fill.
if (_cameraEnabled && _mainCamera != null && _mainCamera.RenderCamera())
{
if (_mainCamera._vignette != null)
{
PidGUI.DrawTexture(_vignetteRect, _mainCamera._vignette);
}
}
else
{
PidGUI.matrix = Matrix4x4.identity;
PidGUI.DrawRect(PidGUI.ScreenArea, PidGUI.BackgroundColor);
}
}
public override void InternalUpdate(float time, float deltaTime)
{
}
public void SetActiveCamera(CameraBase cam)
{
if (cam != null && OnCameraRegister != null)
{
_mainCamera = cam;
OnCameraRegister();
}
else
{
_mainCamera = cam;
}
// Example: a screen area of 0,0,1280,720 becomes -2,-2,1284,724, so the vignette overhangs each
// edge by two pixels.
_vignetteRect = PidGUI.ScreenArea;
_vignetteRect.x -= 2f;
_vignetteRect.y -= 2f;
_vignetteRect.width += 4f;
_vignetteRect.height += 4f;
}
public CameraBase GetMainCamera()
{
return GetCurrentCamera();
}
public override void OnDestroy()
{
MM.Get.FreeGUIHook(new MM.BasicDelegate(OnGUI));
}
CameraBase _mainCamera;
Rect _vignetteRect;
bool _cameraEnabled = true;
public delegate void CameraRegisterDelegate();
public CameraRegisterDelegate OnCameraRegister;
}
