/*
 * Fires a bullet along the stick from 1.6 units out every _fireInterval seconds, when active and
 * any player is within 20 units.
 */
using UnityEngine;

public class RotationTurret : RotationCamera
{
	
	public BulletBuilder.BulletType _bulletType;
	public float _fireInterval = 1;
	private float _fireTime;
	
	public override void Update()
	{
		base.Update ();
		
		bool fire = false;
		foreach(PlayerBase pb in MM.Get._playerManager.GetPlayers()) {
			if ((pb.transform.position - transform.position).magnitude < 20) {
				fire = true;
			}
		}
		
		_fireTime += Time.deltaTime;
		if (_fireTime > _fireInterval) {
			if (fire && _active) {
				Fire();
			}
			// The timer resets even without a shot, so a player who comes close waits for the next
			// tick.
			_fireTime = 0;
		}
	}
	
	void Fire()
	{
		BulletBuilder.Get.Create(_bulletType, _stick.position + _stick.transform.forward * 1.6f, _stick.transform.forward);
	}
	
}
