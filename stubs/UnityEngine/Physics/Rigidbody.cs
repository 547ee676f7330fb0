// Part of a stand-in for the Unity engine: Rigidbody. Nothing simulates it: it keeps the state the code sets, and the
// forces the code adds change its velocity and angular velocity; nothing moves the body.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112,
		FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		bool _sleeping;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 centerOfMass { get; set; }
		public Vector3 inertiaTensor { get; set; } = Vector3.one;
		public float maxAngularVelocity { get; set; } = 7f;
		public float sleepVelocity { get; set; } = 0.14f;
		public float sleepAngularVelocity { get; set; } = 0.14f;
		public RigidbodyConstraints constraints { get; set; }

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public bool IsSleeping() { return _sleeping; }
		public void Sleep() { _sleeping = true; }
		public void WakeUp() { _sleeping = false; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			velocity += Change(force, Vector3.one, mode);
			_sleeping = false;
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			// The inertia tensor is diagonal in the body's own axes.
			Quaternion r = transform.rotation;
			Vector3 inertia = inertiaTensor;
			Vector3 local = Change(Quaternion.Inverse(r) * torque, new Vector3(1f / inertia.x, 1f / inertia.y, 1f / inertia.z), mode);
			angularVelocity = Vector3.ClampMagnitude(angularVelocity + r * local, maxAngularVelocity);
			_sleeping = false;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - WorldCenterOfMass(), force), mode);
		}

		/// <summary>Pushes the body away from the explosion, the force falling off linearly to nothing at the radius
		/// (a radius of 0: the full force at any distance); the explosion seems centred upwardsModifier below its y.</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 center = WorldCenterOfMass();
			float distance = Vector3.Distance(center, explosionPosition);
			if (explosionRadius > 0f && distance > explosionRadius) return;
			Vector3 direction = (center - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
			AddForce(direction * explosionForce * (explosionRadius > 0f ? 1f - distance / explosionRadius : 1f), mode);
		}

		Vector3 WorldCenterOfMass() { return transform.position + transform.rotation * centerOfMass; }

		/// <summary>The velocity change of a force applied for one fixed step (Force, Acceleration) or at once
		/// (Impulse, VelocityChange); inverse is the inverse mass (every body's is 1) or inertia per axis.</summary>
		static Vector3 Change(Vector3 force, Vector3 inverse, ForceMode mode)
		{
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) force = Vector3.Scale(force, inverse);
			return mode == ForceMode.Force || mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;
		}
	}
}
