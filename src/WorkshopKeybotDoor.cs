/*
 * Opens a lit door when a KeyBot enters its "_Collision" child while the door is closed. On entry
 * it turns on the KeyBot's lamp, plays the open and key sounds, toggles any SwitchLamp and lights
 * the door's lights. This class has no close path of its own.
 */
using UnityEngine;

/// <summary>
/// Implements an impact activated door with lights, opens on collision.
/// </summary>
public class WorkshopKeybotDoor : WorkshopDoorLight, ICollisionBehaviour
{
    public AudioClip _keyBotSound;

    CollisionBehavior.Type ICollisionBehaviour._type
    {
        get { return CollisionBehavior.Type.noType; }
    }
    protected override void Start()
    {
        base.Start();
  
        Transform t = transform.Find("_Collision");
        
        if (t)
        {
            t.GetComponent<CollisionBehavior>().RegisterListner(this);
        }
    }

    public void OnTouch(ICollisionBehaviour icb, CollisionBehavior.CollisionArgs args)
    {
        // Ignoring touches on an open door and anything but an enter stops repeated or lingering
        // contact from reopening it or replaying its sounds.
        if (!_isOpen)
        {
            if (args._collisionType == CollisionBehavior.CollisionType.enter)
            {
                if(icb is KeyBot)
                {
                    KeyBot keybot = icb as KeyBot;
                    keybot.ToggleLamp(true);
                    Open();
					MM.Get._audioManager.PlaySound( _keyBotSound, false, this.transform.position );
                                      
                    if (GetComponent<SwitchLamp>())
                    {
                        GetComponent<SwitchLamp>().Toggle(); // Switch the lamp if i have any
                    }

                    _light.SetActiveRecursively(true);
                }
            }
        }
    }
}
