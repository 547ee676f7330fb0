/*
 * Keeps an object on its parent's position while clamping it inside a world-space box on the
 * chosen axes.
 */
using UnityEngine;

public class ChildBounds : PidBehaviour
{
    public enum Limit
    {
        X,
        Y,
        X_AND_Y,
    }

    public Limit    _limit;
    public Vector3  _internalMin;
    public Vector3  _internalMax;

    public override void Start ()
    {
        Vector3 oldMinVector3 = _internalMin;
        Vector3 oldMaxVector3 = _internalMax;

        // Swaps x and y bounds entered in reverse, so Clamp gets ordered bounds; z stays as
        // entered.
        _internalMin.x = Mathf.Min( oldMinVector3.x, oldMaxVector3.x );
        _internalMin.y = Mathf.Min( oldMinVector3.y, oldMaxVector3.y );

        _internalMax.x = Mathf.Max( oldMinVector3.x, oldMaxVector3.x );
        _internalMax.y = Mathf.Max( oldMinVector3.y, oldMaxVector3.y );
	}

    public override void Update()
    {
        if (PidTimer._isPaused)
        {
            return;
        }

        // Snaps back to the parent before clamping each frame. A parent at x 15 with bounds 0 to
        // 10 leaves the child at x 10.
        transform.localPosition = Vector3.zero;

        Vector3 pos = transform.position;

            if ( _limit == Limit.X || _limit == Limit.X_AND_Y ) { pos.x = Mathf.Clamp( pos.x, _internalMin.x, _internalMax.x ); }
            if ( _limit == Limit.Y || _limit == Limit.X_AND_Y ) { pos.y = Mathf.Clamp( pos.y, _internalMin.y, _internalMax.y ); }   

        transform.position = pos;
    }
}
