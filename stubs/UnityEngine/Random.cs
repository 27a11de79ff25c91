// Stand-in for UnityEngine.Random: a seedable, deterministic xorshift128 generator.
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			public uint s0, s1, s2, s3;
		}

		private static State s_State = Seeded((int)(DateTime.UtcNow.Ticks & 0x7fffffff));

		public static State state { get => s_State; set => s_State = value; }

		public static void InitState(int seed) => s_State = Seeded(seed);

		private static State Seeded(int seed)
		{
			// Unity seeds its xorshift128 from a 32-bit linear congruential run.
			State s;
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1u;
			s.s2 = s.s1 * 1812433253u + 1u;
			s.s3 = s.s2 * 1812433253u + 1u;
			return s;
		}

		private static uint Next()
		{
			uint t = s_State.s0 ^ (s_State.s0 << 11);
			s_State.s0 = s_State.s1;
			s_State.s1 = s_State.s2;
			s_State.s2 = s_State.s3;
			s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
			return s_State.s3;
		}

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		/// <summary>An int in [min, max): max is excluded, and min is returned when max ≤ min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return min + (int)(Next() % (uint)(max - min));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float radius = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
			}
		}
	}
}
