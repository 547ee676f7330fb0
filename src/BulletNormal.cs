/*
 * Plain bullet: it flies like BulletBase, and its Initialize only calls the base.
 */
using UnityEngine;

public class BulletNormal : BulletBase {
	public override void Initialize (Vector3 direction)
	{
		base.Initialize (direction);
	}
}
