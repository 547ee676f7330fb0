using UnityEngine;

/// <summary>
/// The funnel on the Gourmand boss. It swallows gravity grapes only while the boss is angry with
/// its mouth shut, and a grape in it forces the mouth open with a gravity beam.
/// </summary>
public class GourmandFunnel : FunnelBase
{
	public Gourmand _gourmand;

	public override bool IsFull()
	{
		return !_gourmand.Active || _gourmand._mouthOpen;
	}

	public void Damage()
	{
		_gourmand.SpawnGravityBeam(GetCenter());
	}
}
