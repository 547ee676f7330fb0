/*
 * Passes animation event calls on this object to the assigned Crook.
 */
using UnityEngine;

public class CrookAnimationCallbackRelay : MonoBehaviour {

public Crook _crook;

public void FireBulletAnimation() {
	_crook.FireBulletAnimation();
}

public void MoveAnimation() {
	_crook.MoveAnimation();
}

}
