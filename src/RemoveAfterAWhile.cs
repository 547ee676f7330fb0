/*
 * Destroys its game object when a frame countdown or a seconds countdown (advanced by PidTimer's
 * delta) reaches zero; a setting of zero or less leaves that countdown off.
 */
using UnityEngine;

public class RemoveAfterAWhile:MonoBehaviour
{
    public int _frames = 0;
    public float _seconds = 0.0f;

    void Update()
    {
        if (_frames > 0)
        {
            _frames--;
            if (_frames <= 0)
            {
                Destroy(gameObject);
                return;
            }
        }

        if (_seconds > 0.0f)
        {
            _seconds -= PidTimer._deltaTime;
            if (_seconds <= 0.0f)
            {
                Destroy(gameObject);
                return;
            }
        }
    }
}
