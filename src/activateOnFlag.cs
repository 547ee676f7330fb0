using UnityEngine;

/// <summary>
/// 
/// activates the active object based on the state of a flag
/// 
/// used when levels can be completed multiple times and you want
/// to add something that should only show up once
/// 
/// it's better to use this instead of an event script for the level
/// as it adds unnecessary events to the script. while an activation
/// will check for a bool.
/// 
/// </summary>


public class ActivateOnFlag : MonoBehaviour, IInstanceReferencee
{
	public string _flagName = string.Empty;
	public GameObject _activate;
	public GameObject _deactivate;
	
	public Color _cameraStartFogOn;
	public Color _cameraEndFogOn;
	
	public Color _cameraStartFogOff;
	public Color _cameraEndFogOff;		

	public void ResolveReferences()
	{
		// An empty flag name leaves scenery and fog untouched.
		if( _flagName == string.Empty )
		{
			return;
		}
		
		bool flagResult = MM.Get._gameState.GetFlag( _flagName );

		if( _activate )
		{
			_activate.SetActiveRecursively( flagResult );
		}
		
		if( _deactivate )
		{
			_deactivate.SetActiveRecursively( !flagResult );
		}
		
		// Fog colours are set on the camera active at this moment; this expects a WorldPlaneFog on
		// that camera.
		WorldPlaneFog fog = MM.Get._cameraManager.GetCurrentCamera().gameObject.GetComponent<WorldPlaneFog>();
		
		if( flagResult == true ) 
		{
			fog._startFogColor = _cameraStartFogOn;
			fog._endFogColor = _cameraEndFogOn;
		}
		else
		{
			fog._startFogColor = _cameraStartFogOff;
			fog._endFogColor = _cameraEndFogOff;			
		}
	}
}
