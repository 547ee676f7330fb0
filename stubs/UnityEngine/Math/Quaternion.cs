// Part of a stand-in for the Unity engine: Quaternion.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// A rotation as the engine keeps it. Euler angles are in degrees and apply Z, then X, then Y
	/// (q = Y * X * Z); rotations turn a left-handed frame whose forward is +Z.
	/// </summary>
	public struct Quaternion
	{
		/// <summary>
		/// Unity exposes kEpsilon as a public constant with the same value, but here it is private.
		/// </summary>
		const float kEpsilon = 1e-6f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get { return ToEuler(this); }
			set { this = Euler(value); }
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x = rotation.x * 2f;
			float y = rotation.y * 2f;
			float z = rotation.z * 2f;
			float xx = rotation.x * x;
			float yy = rotation.y * y;
			float zz = rotation.z * z;
			float xy = rotation.x * y;
			float xz = rotation.x * z;
			float yz = rotation.y * z;
			float wx = rotation.w * x;
			float wy = rotation.w * y;
			float wz = rotation.w * z;
			return new Vector3(
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs)
		{
			return Dot(lhs, rhs) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion lhs, Quaternion rhs)
		{
			return !(lhs == rhs);
		}

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static float Angle(Quaternion a, Quaternion b)
		{
			float dot = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
			return dot > 1f - kEpsilon ? 0f : MathF.Acos(dot) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float mag = axis.magnitude;
			if (mag <= 1e-6f)
				return identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = MathF.Sin(half) / mag;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			float hx = x * Mathf.Deg2Rad * 0.5f;
			float hy = y * Mathf.Deg2Rad * 0.5f;
			float hz = z * Mathf.Deg2Rad * 0.5f;
			float cx = MathF.Cos(hx), sx = MathF.Sin(hx);
			float cy = MathF.Cos(hy), sy = MathF.Sin(hy);
			float cz = MathF.Cos(hz), sz = MathF.Sin(hz);
			// (qY * qX) * qZ written out.
			return new Quaternion(
				cy * sx * cz + sy * cx * sz,
				sy * cx * cz - cy * sx * sz,
				cy * cx * sz - sy * sx * cz,
				cy * cx * cz + sy * sx * sz);
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		static Vector3 ToEuler(Quaternion q)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			float m00 = 1f - (yy + zz), m01 = xy - wz, m02 = xz + wy;
			float m10 = xy + wz, m11 = 1f - (xx + zz), m12 = yz - wx;
			float m22 = 1f - (xx + yy);
			Vector3 v;
			if (m12 < 0.999f)
			{
				if (m12 > -0.999f)
				{
					v.x = MathF.Asin(-m12);
					v.y = MathF.Atan2(m02, m22);
					v.z = MathF.Atan2(m10, m11);
				}
				else
				{
					v.x = MathF.PI * 0.5f;
					v.y = MathF.Atan2(m01, m00);
					v.z = 0f;
				}
			}
			else
			{
				v.x = -MathF.PI * 0.5f;
				v.y = MathF.Atan2(-m01, m00);
				v.z = 0f;
			}
			return MakePositive(v * Mathf.Rad2Deg);
		}

		// The engine lifts angles below -0.0001 rad by a turn and drops those above a turn less that.
		static Vector3 MakePositive(Vector3 euler)
		{
			const float negativeFlip = -0.0001f * Mathf.Rad2Deg;
			const float positiveFlip = 360f + negativeFlip;
			for (int i = 0; i < 3; i++)
			{
				if (euler[i] < negativeFlip)
					euler[i] += 360f;
				else if (euler[i] > positiveFlip)
					euler[i] -= 360f;
			}
			return euler;
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		/// <summary>
		/// The rotation whose +Z looks along forward and whose +Y is as near upwards as it can be. When
		/// forward is parallel to upwards it falls back to the rotation from +Z to forward; a zero
		/// forward gives identity.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			float mag = forward.magnitude;
			// Unity also returns identity for a zero forward vector, but it logs a "Look rotation
			// viewing vector is zero" message as well, while this stub returns without logging.
			if (mag < Vector3.kEpsilon)
				return identity;
			Vector3 z = forward / mag;
			Vector3 x = Vector3.Cross(upwards, z);
			float xMag = x.magnitude;
			if (xMag < Vector3.kEpsilon)
				return FromToRotation(Vector3.forward, z);
			x /= xMag;
			Vector3 y = Vector3.Cross(z, x);
			return FromMatrix(x.x, y.x, z.x, x.y, y.y, z.y, x.z, y.z, z.z);
		}

		public void SetLookRotation(Vector3 view, Vector3 up)
		{
			this = LookRotation(view, up);
		}

		/// <summary>
		/// The shortest rotation that turns fromDirection onto toDirection; opposite directions turn
		/// half a turn about an axis square to them.
		/// </summary>
		internal static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			// Unity's FromToRotation is public, but here it is internal, so only code in this
			// assembly can call it.
			float fromMag = fromDirection.magnitude;
			float toMag = toDirection.magnitude;
			if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon)
				return identity;
			Vector3 from = fromDirection / fromMag;
			Vector3 to = toDirection / toMag;
			Vector3 v = Vector3.Cross(from, to);
			float e = Vector3.Dot(from, to);
			if (e > 1f - kEpsilon)
				return identity;
			if (e < -1f + kEpsilon)
			{
				Vector3 left = new Vector3(0f, from.z, -from.y);
				if (Vector3.Dot(left, left) < kEpsilon)
					left = new Vector3(-from.z, 0f, from.x);
				left /= left.magnitude;
				Vector3 up = Vector3.Cross(left, from);
				float fxy = -from.x * from.y, fxz = -from.x * from.z, fyz = -from.y * from.z;
				float uxy = up.x * up.y, uxz = up.x * up.z, uyz = up.y * up.z;
				float lxy = -left.x * left.y, lxz = -left.x * left.z, lyz = -left.y * left.z;
				float m00 = -from.x * from.x + up.x * up.x - left.x * left.x;
				float m11 = -from.y * from.y + up.y * up.y - left.y * left.y;
				float m22 = -from.z * from.z + up.z * up.z - left.z * left.z;
				float m01 = fxy + uxy + lxy, m02 = fxz + uxz + lxz, m12 = fyz + uyz + lyz;
				return FromMatrix(m00, m01, m02, m01, m11, m12, m02, m12, m22);
			}
			float h = (1f - e) / Vector3.Dot(v, v);
			float hvx = h * v.x, hvz = h * v.z;
			float hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
			return FromMatrix(
				e + hvx * v.x, hvxy - v.z, hvxz + v.y,
				hvxy + v.z, e + h * v.y * v.y, hvyz - v.x,
				hvxz - v.y, hvyz + v.x, e + hvz * v.z);
		}

		public void SetFromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			this = FromToRotation(fromDirection, toDirection);
		}

		// A rotation matrix (given row by row) to a unit quaternion (Shoemake's method, as the engine).
		static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
		{
			Quaternion q;
			float trace = m00 + m11 + m22;
			if (trace > 0f)
			{
				float root = MathF.Sqrt(trace + 1f);
				q.w = 0.5f * root;
				root = 0.5f / root;
				q.x = (m21 - m12) * root;
				q.y = (m02 - m20) * root;
				q.z = (m10 - m01) * root;
			}
			else if (m00 >= m11 && m00 >= m22)
			{
				float root = MathF.Sqrt(m00 - m11 - m22 + 1f);
				q.x = 0.5f * root;
				root = 0.5f / root;
				q.w = (m21 - m12) * root;
				q.y = (m10 + m01) * root;
				q.z = (m20 + m02) * root;
			}
			else if (m11 >= m22)
			{
				float root = MathF.Sqrt(m11 - m22 - m00 + 1f);
				q.y = 0.5f * root;
				root = 0.5f / root;
				q.w = (m02 - m20) * root;
				q.z = (m21 + m12) * root;
				q.x = (m01 + m10) * root;
			}
			else
			{
				float root = MathF.Sqrt(m22 - m00 - m11 + 1f);
				q.z = 0.5f * root;
				root = 0.5f / root;
				q.w = (m10 - m01) * root;
				q.x = (m02 + m20) * root;
				q.y = (m12 + m21) * root;
			}
			return Normalize(q);
		}

		/// <summary>
		/// Unity's Quaternion.Normalize is public and returns identity when the magnitude is below
		/// Mathf.Epsilon. This one is private and always divides, so a zero quaternion gives NaN
		/// components.
		/// </summary>
		static Quaternion Normalize(Quaternion q)
		{
			float mag = MathF.Sqrt(Dot(q, q));
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		/// <summary>
		/// Component-wise blend along the shorter way round, normalised; t is clamped to [0, 1].
		/// </summary>
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f)
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.w + t * (b.w - a.w)));
		}

		/// <summary>
		/// Spherical blend along the shorter way round; t is clamped to [0, 1]. Nearly equal rotations
		/// (cos &gt;= 0.95) are blended by Lerp, as the engine does.
		/// </summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float dot = Dot(a, b);
			if (dot < 0f)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			if (dot >= 0.95f)
				return Lerp(a, b, t);
			float angle = MathF.Acos(dot);
			float inv = 1f / MathF.Sin(angle);
			float sa = MathF.Sin(angle * (1f - t));
			float sb = MathF.Sin(angle * t);
			return new Quaternion((a.x * sa + b.x * sb) * inv, (a.y * sa + b.y * sb) * inv, (a.z * sa + b.z * sb) * inv, (a.w * sa + b.w * sb) * inv);
		}

		public override bool Equals(object other)
		{
			if (!(other is Quaternion))
				return false;
			Quaternion q = (Quaternion)other;
			return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
