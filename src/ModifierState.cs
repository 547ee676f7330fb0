/*
 * Data holder with a removal flag and a lerp value, and no logic.
 */
using UnityEngine;

public class ModifierState {
    public bool _desiresRemoval;

    public float _lerpState;
}
