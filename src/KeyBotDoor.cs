/*
 * Opens a lit door once, the first time a KeyBot touches it with collision type 0. The touch turns
 * on the KeyBot's lamp, toggles any SwitchLamp on the door and enables the door light.
 */
using UnityEngine;

public class KeyBotDoor : LivingroomDoorLight, ICollisionBehaviour
{
    
    #region ICollisionBehaviour Members
	CollisionBehavior.Type  ICollisionBehaviour._type
    {
        get { return CollisionBehavior.Type.noType; }
    }

    protected override void Start()
    {
        base.Start();
	    CollisionBehavior c = transform.Find( "_Collision" ).GetComponent<CollisionBehavior>();
        // Registering lets the door's CollisionBehavior call OnTouch.
        c.RegisterListner( this );
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Once open, the door ignores further touches.
        if( _isOpen ) {
            return;
        }
        if( icb is KeyBot && (int)args._collisionType == 0 ) {
            KeyBot kb = icb as KeyBot;
            kb.ToggleLamp( true );
            _isOpen = true;

            if( GetComponent<SwitchLamp>() ) GetComponent<SwitchLamp>().Toggle();
            _light.SetActiveRecursively( true );
        }
    }

    #endregion

}
