// Stand-in for UnityEngine.AnimationCurve and Gradient: real evaluation (Hermite keys; blended colour keys).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0)
				return 0f;
			// Before the first key and after the last, the value is held. Unity does this by
			// default but also has preWrapMode and postWrapMode, which this stub lacks.
			if (time <= keys[0].time)
				return keys[0].value;
			Keyframe last = keys[keys.Length - 1];
			if (time >= last.time)
				return last.value;
			for (int i = 0; i + 1 < keys.Length; i++)
			{
				Keyframe a = keys[i], b = keys[i + 1];
				if (time > b.time)
					continue;
				float dt = b.time - a.time;
				if (dt <= 0f)
					return b.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
				return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
			}
			return last.value;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public Color Evaluate(float time)
		{
			Color c = Blend(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, time);
			c.a = Blend(alphaKeys.Length, i => alphaKeys[i].time, i => new Color(0, 0, 0, alphaKeys[i].alpha), time).a;
			return c;
		}

		/// <summary>
		/// Colours are always blended linearly. Unity's Gradient also has a fixed mode, which this
		/// stub lacks.
		/// </summary>
		private static Color Blend(int count, Func<int, float> timeAt, Func<int, Color> valueAt, float time)
		{
			if (count == 0)
				return Color.white;
			if (time <= timeAt(0))
				return valueAt(0);
			for (int i = 0; i + 1 < count; i++)
				if (time <= timeAt(i + 1))
					return Color.Lerp(valueAt(i), valueAt(i + 1), Mathf.InverseLerp(timeAt(i), timeAt(i + 1), time));
			return valueAt(count - 1);
		}
	}
}
