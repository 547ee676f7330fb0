/*
 * Unity component that relays update, late update, GUI, quit and focus callbacks to the MM
 * singleton; Awake destroys the GameObjects of any other instances so only this one drives MM.
 */
using UnityEngine;

public class MasterManagerObjectScript : MonoBehaviour
{
    private MM mm;

    void Awake()
    {
        MasterManagerObjectScript[] objects = (MasterManagerObjectScript[])FindObjectsOfType(typeof(MasterManagerObjectScript));

        foreach (MasterManagerObjectScript other in objects)
        {
            if (other != this)
            {
                // DestroyImmediate removes the duplicate's entire GameObject at once, not just the
                // component.
                DestroyImmediate(other.gameObject);
            }
        }
        mm = MM.Get;
        transform.parent = null;
    }

    void Update()
    {
        if ( mm == null )
        {
            mm = MM.Get;
        }
        mm.InternalUpdate(PidTimer._time, PidTimer._deltaTime);
    }

    void LateUpdate()
    {
        mm.LateUpdate();
    }

    void OnGUI()
    {
        if ( mm == null )
        {
            mm = MM.Get;
        }
        mm.OnGUI();
    }

    public void OnApplicationQuit()
    {
        if ( mm == null )
        {
            mm = MM.Get;
        }
        // CleanUp only queues the shutdown; clearing mm makes Update and OnGUI fetch MM.Get again
        // if they still run.
        mm.CleanUp();
        mm = null;
    }

    void OnApplicationFocus(bool focus)
    {
        if ( mm != null )
        {
            mm.OnApplicationFocus(focus);
        }
    }
}
