using UnityEngine;

	/// @brief Burst Beam Hack Trigger class implementation.
	/// This script registers its position as a danger zone for the Burst Beam.
	/// Used for the flowers in the dance and tail whip puzzles.
	public class BurstBeamHackTrigger : MonoBehaviour {
		
		// Properties.
		public Vector3 _min = Vector3.zero;
		public Vector3 _max = Vector3.zero;
		
		// Size multipliers.
		public float _scaleMultiplierPC = 1.0f;
		public float _scaleMultiplierPS3 = 1.0f;
		public float _scaleMultiplierXbox = 1.0f;
		
		/// @brief Test if a point is in the box.
		/// @param p The point to test.
		/// @return True if the point is inside the box.
		public bool IsInside(Vector3 p) {
			if (p.x < transform.position.x + _min.x) return false;
			if (p.x > transform.position.x + _max.x) return false;
			if (p.y < transform.position.y + _min.y) return false;
			if (p.y > transform.position.y + _max.y) return false;			
			return true;
		}
		
		/// @brief Debug drawing.
		public void OnDrawGizmos() {
			Gizmos.color = Color.green;

			// A flat box with z set to 0. The size uses absolute values so the box draws even if
			// _min and _max are swapped.
			Vector3 center = transform.position + (_min + _max) * 0.5f;
			center.z = 0.0f;

			Vector3 size = _min - _max;
			size.x = Mathf.Abs(size.x);
			size.y = Mathf.Abs(size.y);
			size.z = 0.0f;

			Gizmos.DrawWireCube(center, size);
		}
	}
