/*
 * Forwards the spit and stomp animation events on this object to the Gourmand on its parent, which
 * it finds in Start.
 */
using UnityEngine;

public class GourmandAnimationCallback : MonoBehaviour {

    Gourmand _gourmand;

    void Start()
    {
        _gourmand = transform.parent.GetComponent<Gourmand>();
    }

    public void SpitCallback()
    {
        _gourmand.SpitCallback();
    }

    public void StompCallback()
    {
        _gourmand.StompCallback();
    }
}
