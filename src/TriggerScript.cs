/*
 * A player-detecting trigger volume, sphere or box, polled every Update. CheckTrigger rebuilds the
 * set of players inside and reports when it turns from empty to occupied or back, and Update maps
 * those transitions to enter and exit events according to triggerStyle. TriggerEvent wraps the
 * chosen event type in an EventAction and sends it through SendMessage to TriggerEventConnections
 * on this GameObject. OnActivateEvent lets other events switch the trigger on or off; while off,
 * no polling happens.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerScript : MonoBehaviour
{
    public enum TriggerStyle
    {
        ENTER,
        ENTER_EXIT,
        EXIT
    }

    public enum TriggerType
    {
        BOX,
        SPHERE
    }
    
    public TriggerStyle         triggerStyle         = TriggerStyle.ENTER;
    public EventAction.EventActionType eventEnter           = EventAction.EventActionType.Toggle;
    public EventAction.EventActionType eventExit            = EventAction.EventActionType.Toggle;

    /// <summary>
    /// Built once in Start, so moving or rescaling the object afterwards does not move the box,
    /// unlike the sphere test, which reads the live position.
    /// </summary>
    private Bounds              triggerBound;
    public bool                 triggerActive       = true;
    public TriggerType          triggerType         = TriggerType.SPHERE;
    public Vector3              boxSize             = new Vector3(2.0f,2.0f,2.0f);
    public float                sphereSize          = 2.0f;
    /// <summary>
    /// When set, the first event clears triggerActive, so Update stops polling and, for ENTER_EXIT,
    /// the matching exit never fires unless something reactivates the trigger.
    /// </summary>
    public bool                 triggerOnce         = true;

    protected List<PlayerBase>  _playersInside      = new List<PlayerBase>();

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "Light Gizmo.tiff");
    }

    void OnDrawGizmosSelected()
    {
        switch (triggerType)
        {
            case TriggerType.BOX:
                Gizmos.DrawWireCube(transform.position, 
                                    new Vector3( boxSize.x * transform.localScale.x,
                                                 boxSize.y * transform.localScale.y,
                                                 boxSize.z * transform.localScale.z));
                break;
            case TriggerType.SPHERE:
                Gizmos.DrawWireSphere(transform.position, sphereSize * transform.localScale.magnitude);
                break;
        }
    }

    void Awake()
    {

    }
    
    // Use this for initialization
    public virtual void Start()
    {
        // Bounds takes a full size, so a boxSize of 2 reaches 1 unit either side of the centre
        // before scaling.
        triggerBound        = new Bounds(transform.position, 
                                         new Vector3(boxSize.x * transform.localScale.x,
                                                     boxSize.y * transform.localScale.y,
                                                     boxSize.z * transform.localScale.z));


    }

    public bool TriggerEvent(EventAction.EventActionType eat)
    {
        if (triggerActive == false)
            return false;

        if (triggerOnce == true)
            triggerActive = false;

        EventAction _action = new EventAction(eat);
        _action.parent = gameObject;
        // The activator is the first non-null player in the list; with nobody inside it is left
        // unset.
        foreach (PlayerBase _p in _playersInside)
        {
            if (_p != null)
            {
                _action.activator = _p.gameObject;
                break;
            }
        }
        SendMessage("TriggerEventConnections", _action);

        return true;
    }

    public bool OnActivateEvent(EventAction ea)
    {
        print ("Triggered TriggerScript!");

        // Event types other than these three leave triggerActive unchanged; the method returns
        // true either way.
        if (ea.eventType == EventAction.EventActionType.Toggle)
        {
            triggerActive = !triggerActive;
        }
        else if (ea.eventType == EventAction.EventActionType.Activate)
        {
            triggerActive = true;
        }
        else if (ea.eventType == EventAction.EventActionType.Deactivate)
        {
            triggerActive = false;
        }

        return true;
    }

    #region Internal
    public bool PlayerInSphere(PlayerBase pb)
    {
        // The radius scales with the length of localScale: sphereSize 2 at unit scale gives about
        // 2 × 1.732 ≈ 3.46.
        return ((pb.transform.position - transform.position).magnitude < sphereSize * transform.localScale.magnitude);
    }

    public bool PlayerInBox(PlayerBase pb)
    {
        return triggerBound.Contains(pb.transform.position);
    }
    
    public bool PlayerInside(PlayerBase pb)
    {
        // Null players count as outside, so CheckTrigger drops null entries.
        if (pb == null)
            return false;
        
        if (triggerType == TriggerType.SPHERE)
            return PlayerInSphere(pb);
        else
            return PlayerInBox(pb);
    }

    private void PlayerLeave()
    {
        if (triggerStyle == TriggerStyle.ENTER_EXIT ||
            triggerStyle == TriggerStyle.EXIT)
        {
            TriggerEvent(eventExit);
        }
    }

    private void PlayerEnter()
    {
        if (triggerStyle == TriggerStyle.ENTER_EXIT ||
            triggerStyle == TriggerStyle.ENTER)
        {
            TriggerEvent(eventEnter);
        }
    }
    
    protected void CheckTrigger(out bool exit, out bool enter)
    {
        bool    _transitionedIn = _playersInside.Count > 0;

        // Iterates a copy because removing from the list being enumerated would throw.
        foreach (PlayerBase _pb in new List<PlayerBase>(_playersInside))
        {
            if (PlayerInside(_pb) == false)
            {
                _playersInside.Remove(_pb);
            }
        }
        
        // Exit fires only when the last player leaves: with two players inside, one leaving
        // changes nothing.
        if (_transitionedIn == true && _playersInside.Count == 0)
        {   
            exit = true;
        }
        else
        {
            exit = false;
        }
        
        // Snapshot taken after removals, so one player leaving while another arrives in the same
        // frame yields both exit and enter, which Update handles exit first.
        _transitionedIn = _playersInside.Count > 0;
        
        foreach (PlayerBase _pb in MM.Get._playerManager.GetPlayers())
        {
            // The Contains check keeps a tracked player from being added twice.
            if (PlayerInside(_pb) == true && _playersInside.Contains(_pb) == false)
            {
                _playersInside.Add(_pb);
            }
        }

        if (_transitionedIn == false && _playersInside.Count > 0)
        {
            enter = true;
        }
        else
        {
            enter = false;
        }
    }
    #endregion
    
    // Update is called once per frame
    public virtual void Update()
    {
        // While inactive the list is not updated, so after reactivation the first check compares
        // against whoever was inside when it stopped.
        if (triggerActive == true)
        {
            bool exit;
            bool enter;
            
            CheckTrigger(out exit, out enter);
            
            if (exit == true)
            {
                PlayerLeave();
            }
            
            if (enter == true)
            {
                PlayerEnter();
            }
        }
       
    }
}
