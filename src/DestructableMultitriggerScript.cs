/*
 * On an Activate event, fires each entry of _triggersObjects once the time since activation passes
 * its matching delay. Delays must be ascending, because the scan stops at the first entry not yet
 * due.
 */
using UnityEngine;

public class DestructableMultitriggerScript : MonoBehaviour, IInstanceReferencee
{
    public DestructableScript _initial;
    public DestructableScript[] _triggersObjects;
    public float[] _triggersDelays;

    int _triggerIndex = 0;
    /// <summary>
    /// NaN marks the sequence as idle.
    /// </summary>
    private float _initTime = float.NaN;

    public void OnActivateEvent(EventAction ea)
    {
        if (ea.eventType == EventAction.EventActionType.Activate)
        {
            _initTime = PidTimer._time;
        }
    }

    void Update()
    {
        if (!float.IsNaN(_initTime))
        {
            float dist = PidTimer._time - _initTime;

            // The loop lets several entries fire in one frame. A null entry still advances the
            // index, and _triggersObjects needs at least as many entries as _triggersDelays.
            while (_triggerIndex < _triggersDelays.Length && _triggersDelays[_triggerIndex] < dist)
            {
                if (_triggersObjects[_triggerIndex] != null)
                    _triggersObjects[_triggerIndex].OnActivateEvent(new EventAction(EventAction.EventActionType.Activate));
                _triggerIndex++;
            }

            // _triggerIndex is not reset, so a later activation restarts the clock but fires only
            // entries not yet fired.
            if (_triggerIndex >= _triggersDelays.Length)
                _initTime = float.NaN;
        }
    }

    public void ResolveReferences()
    {
        _triggersObjects = ActivationControl.ResolveReferences(_triggersObjects);
    }
}
