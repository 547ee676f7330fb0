/*
 * Draws a stretchy link between two collectables and lets a touched one drag the other while the
 * link is in range. Each frame it destroys itself if either end is gone. When an end has moved, it
 * reapplies the drag, centres itself between the ends, and rotates and scales to span them,
 * thinning as they pull apart.
 */
using UnityEngine;

public class CollectableConnection : MonoBehaviour, IInstanceReferencee
{
    private const float THICKNESS         = 0.25f;
    private const float MIN_DISTANCE      = 1f;
    public const float MAX_STRETCH_DISTANCE = 3f;

    public Collectable _a = null;
    public Collectable _b = null;

    private float _startMagnitude = 0f;
    private Vector3 _lastA;
    private Vector3 _lastB;

    public void SetStartMagnitude(Vector3 a, Vector3 b)
    {
        // Rest length, at least MIN_DISTANCE, so drag ratios and stretch are measured from a
        // non-zero base.
        _startMagnitude = Mathf.Max(MIN_DISTANCE, (a-b).magnitude);
    }

    public void SetCollectables(Collectable a, Collectable b)
    {
        _a = a;
        _b = b;
        ResolveReferences();
    }

    public void ResolveReferences()
    {
        if (_a != null)
        {
            _a = ActivationControl.ResolveReference(_a.gameObject).GetComponent<Collectable>();
            renderer.material = _a._connectionMaterial;
        }

        if (_b != null)
        {
            _b = ActivationControl.ResolveReference(_b.gameObject).GetComponent<Collectable>();
        }

        // Sets the rest length only once, from the ends' positions when both first resolve.
        if (_a != null && _b != null && _startMagnitude == 0f)
        {
            SetStartMagnitude(_a.transform.position, _b.transform.position);
        }
    }

    public void Update()
    {
        if (!_a || !_b)
        {
            Destroy(gameObject);
            return;
        }

        if (!_a.enabled || !_b.enabled)
        {
            return;
        }

        Vector3 a = _a.transform.position;
        Vector3 b = _b.transform.position;

        if (a != _lastA || b != _lastB)
        {
            _lastA = a;
            _lastB = b;
            Vector3 delta = b - a;

            // Distance as a fraction of rest length plus MAX_STRETCH_DISTANCE, where up to 1 means
            // in range. Rest 2 and distance 3.5 give 0.7, so a touched end drags the other.
            float relativeLength = delta.magnitude / (_startMagnitude + MAX_STRETCH_DISTANCE);
            if (relativeLength <= MIN_DISTANCE)
            {
                if (_a.IsTouched())
                {
                    _b.BeingDraggedBy(_a, relativeLength);
                }
                if (_b.IsTouched())
                {
                    _a.BeingDraggedBy(_b, relativeLength);
                }
            }

            Vector3 lastPos = transform.position;
            Vector3 newPos = (a + b) * 0.5f;
            newPos.z += 0.1f;

            if (newPos != lastPos)
            {
                transform.position = newPos;

                Vector3 newRotation = transform.localEulerAngles;
                newRotation.z = 360f - Mathf.Rad2Deg * Mathf.Atan2(delta.y, delta.x);
                transform.localEulerAngles = newRotation;

                // Thickness falls linearly from THICKNESS to 0 over the first 3 units of stretch
                // past rest length. Rest 2 and distance 3.5 give 1.5 / 3 = 0.5, so thickness is
                // 0.125.
                float diffOverMax = Mathf.Clamp01(Mathf.Max(0f, delta.magnitude - _startMagnitude) / CollectableConnection.MAX_STRETCH_DISTANCE);

                Vector3 scale = transform.localScale;
                scale.x = delta.magnitude;
                scale.y = scale.z = THICKNESS * (1f - diffOverMax);
                transform.localScale = scale;
            }
        }
    }
}
