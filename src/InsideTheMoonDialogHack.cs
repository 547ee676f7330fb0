/*
 * Waits 0.25 s, then makes sure the dialog scene has started. If the dialog is already active, the
 * object only destroys itself. Otherwise it calls ActivateScene. If the dialog is still inactive
 * or missing, it activates the moving platform, the black hole, the music and every listed event
 * script directly. In every case it destroys itself on the first frame after the delay.
 */
using UnityEngine;

public class InsideTheMoonDialogHack : MonoBehaviour, IInstanceReferencee
{
    public DialogController _dialog;
    public BlackHole _blackHole;
    public MovingPlatform _mPlatform;
    public AmbienceAudio _music;
    public EventScript[] _events;

    float _delay = 0.25f;

    private void PrintForceActivate()
    {
        Debug.Log( "**************************************\nFORCING DIALOG!\n**************************************" );
    }

    private void PrintForceFailed()
    {
        if( _dialog == null ) {
            Debug.Log( "**************************************\nDIALOG NULL\nACTIVATING BLACK HOLE\n**************************************" );
        }
        else {
            Debug.Log( "**************************************\nFORCE FAILED!\nACTIVATING BLACK HOLE\n**************************************" );
        }
    }

    void Update()
    {
        // The delay counts down in PidTimer time.
        if( _delay > 0.0f ) {
            _delay -= PidTimer._deltaTime;
            return;
        }
        if( _dialog != null && _dialog.DialogActive ) {
            Destroy( gameObject );
            return;
        }
        PrintForceActivate();
        if( _dialog != null ) { _dialog.ActivateScene(); }
        // Checked again after ActivateScene, so the fallback runs only when that call did not
        // activate the dialog.
        if( _dialog == null || ! _dialog.DialogActive ) {
            PrintForceFailed();
            _mPlatform.OnActivateEvent( new EventAction( EventAction.EventActionType.Activate ) );
            _blackHole.Begin();
            _music.PlayLeft();
            EventAction ea = new EventAction( EventAction.EventActionType.Activate );
            foreach( EventScript e in _events ) {
                // Events without an OnActivateEvent receiver are skipped silently.
                e.SendMessage( "OnActivateEvent", ea, SendMessageOptions.DontRequireReceiver );
            }
        }
        Destroy( gameObject );
    }

    public void ResolveReferences()
    {
        _dialog = ActivationControl.ResolveReference<DialogController>( _dialog );
        _music = ActivationControl.ResolveReference<AmbienceAudio>( _music );
        _mPlatform = ActivationControl.ResolveReference<MovingPlatform>( _mPlatform );
        _blackHole = ActivationControl.ResolveReference<BlackHole>( _blackHole );
        // Each scene reference is swapped for its resolved instance.
        _events = ActivationControl.ResolveReferences<EventScript>( _events );
    }

}
