// Part of the stand-in for the Unity engine: Random, with a fixed seed so that runs repeat.
// ResetSeed (called by Engine.Reset) puts the generator back to its fixed default seed.
namespace UnityEngine
{
	public sealed class Random
	{
		public const int defaultSeed = 12345;
		static System.Random generator = new System.Random(defaultSeed);
		internal static void ResetSeed() { generator = new System.Random(defaultSeed); }

		// 0 .. 1, both inclusive
		public static float value { get { return (float)(generator.Next(0, 16777217) / 16777216.0); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max excluded; with max < min the result lies in (max, min], as Unity does
		public static int Range(int min, int max)
		{
			if (min < max) return generator.Next(min, max);
			if (min > max) return min - generator.Next(0, min - max);
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
