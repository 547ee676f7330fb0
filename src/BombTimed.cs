using UnityEngine;

/// <summary>
/// Timed bomb: it does not go off on impact but bounces about, swelling with each tick, until its
/// fuse runs out.
/// </summary>
public class BombTimed : Bomb {

	public BombTimed() {
		_explodeOnImpact = false;
	}

	protected override float GetWobbleScale() {
		// Two swells a second, each to 1.2 and back, resting at 1.0 between them.
		float interpPoint = Mathf.Clamp01(Mathf.Sin(_time * Mathf.PI * 4));
		return Mathf.Lerp(1.0f, 1.2f, interpPoint);
	}
}
