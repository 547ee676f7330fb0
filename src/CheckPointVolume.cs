/*
 * Sets the game's respawn checkpoint when a living player enters a box-shaped volume. Update
 * counts the players inside each frame and fires only when the count goes from none to some. It
 * also needs a cooldown that runs down only while the volume is empty. Firing can move the
 * lantern's spawn position and, for one-shot volumes, switch off the co-op lamp and disable the
 * component. It also toggles a debug icon GUI hook to follow the editor's gameplay layer flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CheckPointVolume : MonoBehaviour, IInstanceReferencee
{
    const float CheckPointCooldown = 3f;

	public bool     _lookRight = true;
	public bool     _onlyOnce  = false;

    Vector3         _spawnPoint;
    int             _playersInside;
    float           _cooldownRemaining = 0f;
    Transform       _lanternPos;

    public Transform _coopSpark;
    public Transform _coopLamp;
    public MeshRenderer _coopLightball;
    public Color     _lampOffColor = new Color(0.09019608f, 0.09019608f, 0.09019608f);
    public AudioClip _coopActivateSound;

    bool    _drawRegistered = false;

    Material _coopLampMaterial;

    void Start ()
    {
        _lanternPos = transform.Find("_LanternPos");

        _spawnPoint = transform.position;
        // The spawn point defaults to the volume's centre. A direct child tagged ControlPoint
        // overrides it; with several such children, the last one iterated wins.
        foreach ( Transform child in transform )
        {
            if ( child.gameObject.tag == "ControlPoint" )
            {
                _spawnPoint = child.position;
            }
        }

        _playersInside = 0;

        if (Application.isPlaying && _coopLamp != null)
        {
            var meshRenderer = _coopLamp.GetComponent<MeshRenderer>();
            // Takes the second material slot. The materials accessor returns per-renderer
            // instances, which OnDestroy destroys.
            if (meshRenderer != null && meshRenderer.materials.Length >= 2)
                _coopLampMaterial = meshRenderer.materials[1];
        }
    }

    void OnDrawGizmos()
    {
        if (EditorInterface.Get._layerGameplay)
            Gizmos.DrawIcon(transform.position, "checkpoint.png");
    }

    void DrawIcon()
    {
        float iconSize = 50f;
        var screenPosition = PidGUI.WorldToScreenPoint(_spawnPoint);
        PidGUI.DrawRect(new Rect(screenPosition.x - iconSize, screenPosition.y - iconSize, iconSize * 2f, iconSize * 2f), new Color(0f, .5f, 0f, .5f));
    }

    public void OnDestroy()
    {
        if (_drawRegistered)
            MM.Get.FreeGUIHook(DrawIcon);

        if (Application.isPlaying && _coopLampMaterial != null)
            Destroy(_coopLampMaterial);
        _coopLampMaterial = null;
    }

    public void ActivateCheckPoint()
    {
        MM.Get._gameState.SetCheckPoint(_spawnPoint, _lookRight ? 1f : -1f);
    }

    void Update ()
    {
	if ( EditorInterface.Get._layerGameplay && !_drawRegistered )
	{
	    _drawRegistered = true;
            MM.Get.RegisterGUIHook(1000, DrawIcon);
	}
	else if ( !EditorInterface.Get._layerGameplay && _drawRegistered )
	{
	    _drawRegistered = false;
	    MM.Get.FreeGUIHook(DrawIcon);
	}

	int numberOfPlayersInside = GetNumberOfPlayersInside();
        // Fires only on the frame the count goes from zero to non-zero, so players who stay inside
        // do not fire it again.
        if ( numberOfPlayersInside > 0 &&
             _playersInside == 0 &&
           _cooldownRemaining <= float.Epsilon )
        {
            if ( _lanternPos != null )
            {
                GameObject lantern = GameObject.Find( "Lantern" );

                if ( lantern )
                {
                    Lantern lanternScript = lantern.GetComponent<Lantern>();
                    lanternScript.SetSpawnPos( _lanternPos.position );
                }
            }

            if ( _onlyOnce )
            {
                enabled = false;
                
                if(_coopLampMaterial != null)
                    _coopLampMaterial.color = _lampOffColor;

                if (_coopLightball != null)
                    _coopLightball.gameObject.active = false;

                // Compares against the checkpoint still in effect, before SetCheckPoint below
                // replaces it, so the spark and sound play only when the checkpoint moves here.
                if(MM.Get._gameManager.IsCoop() && MM.Get._gameState._checkPoint._position != _spawnPoint && _coopSpark && _coopLamp)
                {
                    Instantiate(_coopSpark, _coopLamp.position + Vector3.up*0.15f, Quaternion.identity);
                    MM.Get._audioManager.PlaySound(_coopActivateSound, false, _coopLamp.position + Vector3.up*0.15f);
                }
            }

            MM.Get._gameState.SetCheckPoint(_spawnPoint, _lookRight ? 1 : -1);

            _cooldownRemaining = CheckPointCooldown;
        }

        _playersInside = numberOfPlayersInside;
        
        // The cooldown only ticks while the volume is empty. After a trigger, players must spend 3
        // s in total outside before entering fires again. Time spent inside neither uses up nor
        // resets the remaining cooldown.
        if ( _playersInside == 0 )
        {
            _cooldownRemaining = Mathf.Max( _cooldownRemaining - PidTimer._deltaTime, 0f );
        }
    }

    int GetNumberOfPlayersInside()
    {
        int result = 0;

        foreach ( PlayerBase player in MM.Get._playerManager.GetPlayers() )
        {
            if ( player.IsAlive() )
            {
                // Tests containment against an axis-aligned box the size of the local scale,
                // centred on the position, ignoring rotation and parent scale. Points exactly on a
                // face count as outside.
                Vector3 halfScale   = transform.localScale * 0.5f;
                Vector3 diff        = player.transform.position - transform.position;

                diff.x              = Mathf.Abs(diff.x);
                diff.y              = Mathf.Abs(diff.y);
                diff.z              = Mathf.Abs(diff.z);

                if (diff.x < halfScale.x &&
                    diff.y < halfScale.y &&
                    diff.z < halfScale.z)
                {
                    result++;
                }
            }
        }

        return result;
    }

    public void ResolveReferences()
    {
        _coopLamp = ActivationControl.ResolveReference(_coopLamp);
        _coopLightball = ActivationControl.ResolveReference(_coopLightball);
    }
}
