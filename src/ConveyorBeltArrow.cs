/*
 * Turns an arrow under a conveyor belt to show which way the belt runs.
 */
using UnityEngine;

public class ConveyorBeltArrow : PidBehaviour {

private ConveyorBelt _conveyorBelt;

private Vector3 _right = new Vector3(0, 0, 0);
private Vector3 _left = new Vector3(0, 0, 180);

public override void Start() {
	_conveyorBelt = transform.parent.GetComponent<ConveyorBelt>();
}

public override void Update () {
	if (!_conveyorBelt) {
		return;	
	}
	
	// Eases the Z angle toward 0 when the belt's speed is zero or more and toward 180 when it is
	// negative.
	transform.eulerAngles = Vector3.Lerp(transform.eulerAngles,
		_conveyorBelt._speed >= 0 ? _right : _left, Time.deltaTime * 5.0f);
}
	
}
