using UnityEngine;

/// <summary>
/// Implements an event-activated door with lights.
/// </summary>
public class WorkshopDoorLight : WorkshopDoor
{
    public bool         _startOpen;         // Open at start - need to be set to true if we need to change the default value
    public GameObject   _light;             // There might be more than one light
    private float       _flicker = 1f;      // Keeps track of the lights' flickering

    protected override void Awake()
    {
        // When starting open, the factor is set to 1 so the door appears open on the first frame
        // with no sliding animation; base Awake is not called, so fields keep their defaults
        // otherwise.
        if (_startOpen)
        {
            _isOpen = true;
            _openFactor = 1f;
        }

    }

    protected override void Start()
    {
        base.Start();
        _light.SetActiveRecursively(_isOpen);
    }

    protected override void Logic(float t, float dt)
    {
        // A flicker value of 1 means idle; Reactivate resets it to 0 to start a burst.
        if (PidTimer._isPaused || _flicker == 1.0f)
        {
            return;
        }
        // Flicker lasts half a second (rate 2 per second), then settles at 1, leaving the light at
        // whatever the final toggle gave.
        _flicker = Mathf.Min(_flicker + dt * 2.0f, 1.0f);
        // The on-window grows with the flicker value, so the lights blink briefly at first and
        // stay on longer toward the end.
        _light.SetActiveRecursively((_flicker + 0.125f) % 0.5f < _flicker * 0.25f);
    }

    // Activate the door
    public void OnActivateEvent(EventAction ea)
    {
        if (GetComponent<SwitchLamp>())
        {
            GetComponent<SwitchLamp>().Toggle(); // Switching the lamp if i have any
        }
        if (_isOpen){ Close(); } else { Open(); } // Open or close the door based on its current state

        // Runs after the toggle, so the lights match the new state.
        _light.SetActiveRecursively(_isOpen); // Lights follow the door's condition
    }

    // Reactivate the door
    public void OnReactivateEvent(EventAction ea)
    {
        if (ea.eventType == EventAction.EventActionType.Activate)
        {
            if (GetComponent<SwitchLamp>())
            {
                GetComponent<SwitchLamp>().Flicker(); // Flickering lamp! Blind!
            }
            _flicker = 0f;
        }
    }
}
