/*
 * A funnel tied to the Crook: it counts as full whenever the Crook's lid is closed and hides its
 * graphics then. It slides toward x = -0.25 when full and -0.45 when open. Damage spawns an
 * explosion at the exit point and passes the amount on to the Crook.
 */
using UnityEngine;

public class CrookFunnel : FunnelBase {

public Crook _crook;

public GameObject _explosion;

private GameObject _graphics;

public override void Start() {
	base.Start();
	_graphics = transform.Find("funnel/_Graphics").gameObject;
	transform.localPosition = IsFull() ? Vector3.right * -0.25f : Vector3.right * -0.45f;
}

public override bool IsFull() {
	return !_crook.LidOpen();	
}

public override void Update() {
	base.Update();
	_graphics.SetActiveRecursively(!IsFull());
	transform.localPosition = Vector3.MoveTowards(transform.localPosition, IsFull() ? Vector3.right * -0.25f : Vector3.right * -0.45f, Time.deltaTime * 0.25f);
}

public void Damage(float damage) {
	GameObject go = (GameObject)Instantiate(_explosion, GetExitPoint(), Quaternion.identity);
	go.transform.parent = transform;	
	
	_crook.Damage(damage);
}
	
}
