// Part of a stand-in for the Unity engine: Random.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The engine's random numbers, drawn from one fixed-seed generator so that every run repeats;
	/// Reset starts the sequence over.
	/// </summary>
	public sealed class Random
	{
		static System.Random _generator = new System.Random(0);

		internal static void Reset(int seed)
		{
			_generator = new System.Random(seed);
		}

		/// <summary>A number in [0, 1].</summary>
		public static float value
		{
			get { return (float)_generator.NextDouble(); }
		}

		/// <summary>A number in [min, max].</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>
		/// A whole number in [min, max), max itself never drawn; min when they are equal, and a number
		/// in (max, min] when max is below min, as the engine does.
		/// </summary>
		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + _generator.NextInt64((long)max - min));
			if (min > max)
				return (int)(min - _generator.NextInt64((long)min - max));
			return min;
		}

		/// <summary>A point drawn evenly from the surface of the unit sphere.</summary>
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * MathF.PI);
				float r = MathF.Sqrt(1f - z * z);
				return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
			}
		}
	}
}
