/*
 * Calls SetLook on the assigned turret whenever this object becomes visible.
 */
using UnityEngine;
using Corgi;

public class LaserTurretActivate : MonoBehaviour
{
	public EnemyLaserTurret _turret;

	private void OnBecameVisible()
	{
		_turret.SetLook();
	}
}
