// Stand-in for DOTween (DG.Tweening): the tween engine. Tweens are kept in a static list and advanced by a
// hook of the engine loop; each starts on the frame after its creation, reading its start value then.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	public enum Ease
	{
		Linear,
		InQuad,
		OutQuad,
		InOutQuad,
		OutCubic,
		InBack,
		OutBack
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum RotateMode
	{
		/// <summary>Shortest path on each axis (unless relative).</summary>
		Fast,
		/// <summary>The euler angles are interpolated as given.</summary>
		FastBeyond360
	}

	public static class DOTween
	{
		internal static readonly List<Tween> s_Tweens = new List<Tween>();

		static DOTween()
		{
			EngineLoop.s_UpdateHooks.Add(Step);
		}

		public static Tweener<float> To(Func<float> getter, Action<float> setter, float endValue, float duration)
		{
			return new Tweener<float>(null, getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static int KillAll(bool complete = false)
		{
			Tween[] all = s_Tweens.ToArray();
			foreach (Tween t in all)
				t.Kill(complete);
			return all.Length;
		}

		internal static int Kill(object target, bool complete)
		{
			int count = 0;
			foreach (Tween t in s_Tweens.ToArray())
				if (ReferenceEquals(t.m_Target, target) && t.m_Active)
				{
					t.Kill(complete);
					count++;
				}
			return count;
		}

		private static void Step()
		{
			foreach (Tween t in s_Tweens.ToArray())
			{
				if (!t.m_Active || t.m_CreatedFrame == Time.frameCount)
					continue;
				try
				{
					if (!ReferenceEquals(t.m_Target, null) && t.m_Target == null)
						t.Kill(false);
					else
						t.Goto(t.m_Elapsed + (t.m_Unscaled ? Time.unscaledDeltaTime : Time.deltaTime));
				}
				catch (Exception e)
				{
					t.Kill(false);
					EngineLoop.Report(e);
				}
			}
		}

		internal static float Evaluate(Ease ease, float t)
		{
			const float s = 1.70158f;
			float u = t - 1f;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InQuad: return t * t;
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
				case Ease.OutCubic: return 1f + u * u * u;
				case Ease.InBack: return t * t * ((s + 1f) * t - s);
				case Ease.OutBack: return 1f + u * u * ((s + 1f) * u + s);
				default: return 1f - u * u;
			}
		}
	}

	/// <summary>A tween: timing (delay, duration, loops, ease, time scale) and the complete callback.</summary>
	public abstract class Tween
	{
		internal readonly Object m_Target;
		internal readonly int m_CreatedFrame = Time.frameCount;
		internal float m_Duration;
		internal float m_Delay;
		internal float m_Elapsed;
		internal int m_Loops = 1;
		internal LoopType m_LoopType;
		internal Ease m_Ease = Ease.OutQuad;
		internal bool m_Relative;
		internal bool m_Unscaled;
		internal bool m_Active = true;
		private bool m_Started;
		public Action onComplete;

		internal Tween(Object target, float duration)
		{
			m_Target = target;
			m_Duration = duration;
			DOTween.s_Tweens.Add(this);
		}

		public void Kill(bool complete = false)
		{
			if (complete)
				Complete();
			if (!m_Active)
				return;
			m_Active = false;
			DOTween.s_Tweens.Remove(this);
		}

		/// <summary>Sends the tween to its end and calls its callback; no effect on infinite loops.</summary>
		public void Complete()
		{
			if (m_Active && m_Loops >= 0)
				Goto(m_Delay + m_Duration * m_Loops);
		}

		internal void Goto(float elapsed)
		{
			m_Elapsed = elapsed;
			if (elapsed < m_Delay)
				return;
			if (!m_Started)
			{
				m_Started = true;
				Startup();
			}
			float time = elapsed - m_Delay;
			bool done = m_Duration <= 0f || (m_Loops >= 0 && time >= m_Duration * m_Loops);
			int loop = done ? Math.Max(m_Loops, 1) - 1 : (int)(time / m_Duration);
			float pos = done ? 1f : (time - loop * m_Duration) / m_Duration;
			if (m_LoopType == LoopType.Yoyo && loop % 2 == 1)
				pos = 1f - pos;
			Apply(DOTween.Evaluate(m_Ease, pos));
			if (!done)
				return;
			Kill(false);
			try
			{
				onComplete?.Invoke();
			}
			catch (Exception e)
			{
				EngineLoop.Report(e);
			}
		}

		internal virtual void Startup() { }

		internal virtual void Apply(float eased) { }
	}

	/// <summary>A tween of one value of type T through a getter and a setter.</summary>
	public sealed class Tweener<T> : Tween
	{
		private readonly Func<T> m_Getter;
		private readonly Action<T> m_Setter;
		private readonly Func<T, T, float, T> m_Lerp;
		private readonly Func<T, T, T> m_Add;
		private readonly T m_EndValue;
		private T m_Start;
		private T m_End;
		private T m_FromValue;
		private bool m_From;
		private bool m_HasFromValue;
		internal Func<T, T, T> m_Shortest;

		internal Tweener(Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
			: base(target, duration)
		{
			m_Getter = getter;
			m_Setter = setter;
			m_EndValue = endValue;
			m_Lerp = lerp;
			m_Add = add;
		}

		/// <summary>Tweens from the end value to the value the target has when the tween starts.</summary>
		public Tweener<T> From()
		{
			m_From = true;
			return this;
		}

		/// <summary>Tweens from <paramref name="fromValue"/> to the end value.</summary>
		public Tweener<T> From(T fromValue, bool setImmediately = true)
		{
			m_HasFromValue = true;
			m_FromValue = fromValue;
			if (setImmediately)
				m_Setter(fromValue);
			return this;
		}

		internal override void Startup()
		{
			T current = m_Getter();
			T end = m_Relative ? m_Add(current, m_EndValue) : m_EndValue;
			if (m_HasFromValue)
				(m_Start, m_End) = (m_FromValue, end);
			else if (m_From)
				(m_Start, m_End) = (end, current);
			else
				(m_Start, m_End) = (current, end);
			if (m_Shortest != null && !m_Relative)
				m_End = m_Shortest(m_Start, m_End);
		}

		internal override void Apply(float eased)
		{
			m_Setter(m_Lerp(m_Start, m_End, eased));
		}
	}

	/// <summary>A sequence; the game only gives it a delay and a complete callback.</summary>
	public sealed class Sequence : Tween
	{
		internal Sequence() : base(null, 0f) { }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.m_Ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.m_Delay = delay;
			return t;
		}

		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			t.m_Unscaled = isIndependentUpdate;
			return t;
		}

		/// <summary>Loops -1 = infinite.</summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.m_Loops = loops < 0 ? -1 : Math.Max(loops, 1);
			t.m_LoopType = loopType;
			return t;
		}

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			t.m_Relative = isRelative;
			return t;
		}

		public static T OnComplete<T>(this T t, Action action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		/// <summary>From a float on a Vector3 tween: the same value on every axis.</summary>
		public static Tweener<Vector3> From(this Tweener<Vector3> t, float fromValue, bool setImmediately = true)
		{
			return t.From(new Vector3(fromValue, fromValue, fromValue), setImmediately);
		}
	}
}
