// Stand-in for the engine's player loop. EngineLoop is stand-in only: the host (example/) and the tests
// call Frame(dt) or Run(frames, dt) to do what Unity does each frame: set Time, run pending Start,
// the fixed steps with physics, Update, coroutines, tweens, LateUpdate, end-of-frame coroutines,
// then the deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		internal static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSecondsRealtime(float time) { m_Seconds = time; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Waiting;
		internal float m_ResumeAt;
		internal int m_YieldFrame;
		internal bool m_YieldAtEndOfFrame;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}
	}

	public static class EngineLoop
	{
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly HashSet<MonoBehaviour> s_Registered = new HashSet<MonoBehaviour>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
		private static float s_FixedTime;
		private static bool s_InEndOfFrame;

		/// <summary>Hooks run after coroutines each frame, before LateUpdate (the tween stand-in adds itself).</summary>
		internal static readonly List<Action> s_UpdateHooks = new List<Action>();

		/// <summary>Hooks run at the end of the frame (scene loads requested during the frame happen here).</summary>
		internal static readonly List<Action> s_EndOfFrameHooks = new List<Action>();

		/// <summary>When set, an exception thrown by a script's message is rethrown instead of only logged.</summary>
		public static bool ThrowExceptions { get; set; }

		/// <summary>Exceptions thrown by scripts' messages and coroutines since the start (Unity logs and goes on).</summary>
		public static List<Exception> Exceptions { get; } = new List<Exception>();

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogError(e.ToString());
			if (ThrowExceptions)
				throw e;
		}

		internal static void Register(MonoBehaviour mb)
		{
			if (s_Registered.Add(mb))
				s_Behaviours.Add(mb);
		}

		/// <summary>Runs one frame of <paramref name="dt"/> real seconds.</summary>
		public static void Frame(float dt)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			float scaled = dt * Time.timeScale;
			Time.time += scaled;

			RunStarts();

			s_FixedTime += scaled;
			while (s_FixedTime >= Time.fixedDeltaTime)
			{
				s_FixedTime -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Each("FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
			}

			Time.deltaTime = scaled;
			RunStarts();
			Each("Update");
			StepCoroutines(false);
			foreach (Action hook in s_UpdateHooks.ToArray())
				hook();
			Each("LateUpdate");
			Each("OnGUI");
			s_InEndOfFrame = true;
			StepCoroutines(true);
			s_InEndOfFrame = false;
			RunDestroys();
			foreach (Action hook in s_EndOfFrameHooks.ToArray())
				hook();
		}

		/// <summary>Runs <paramref name="frames"/> frames of <paramref name="dt"/> seconds each.</summary>
		public static void Run(int frames, float dt = 1f / 30f)
		{
			for (int i = 0; i < frames; i++)
				Frame(dt);
		}

		private static void Live()
		{
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Registered.RemoveWhere(b => b.m_Destroyed);
		}

		private static void RunStarts()
		{
			Live();
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Started && mb.isActiveAndEnabled)
				{
					mb.m_Started = true;
					Messages.Send(mb, "Start");
				}
		}

		private static void Each(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled)
					Messages.Send(mb, message);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
				c.m_Done = true;
				return c;
			}
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines)
				if (c.m_Owner == owner)
					c.m_Done = true;
		}

		private static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (!c.m_Done && Ready(c, endOfFrame))
					Advance(c);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		private static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.m_Owner.m_Destroyed)
			{
				c.m_Done = true;
				return false;
			}
			switch (c.m_Waiting)
			{
				case WaitForEndOfFrame _:
					return endOfFrame && (Time.frameCount > c.m_YieldFrame || !c.m_YieldAtEndOfFrame);
				case WaitForSeconds _:
					return !endOfFrame && Time.frameCount > c.m_YieldFrame && Time.time >= c.m_ResumeAt;
				case WaitForSecondsRealtime _:
					return !endOfFrame && Time.frameCount > c.m_YieldFrame && Time.unscaledTime >= c.m_ResumeAt;
				case Coroutine inner:
					return !endOfFrame && inner.m_Done;
				case AsyncOperation op:
					return !endOfFrame && op.isDone;
				default:
					return !endOfFrame && Time.frameCount > c.m_YieldFrame;
			}
		}

		private static void Advance(Coroutine c)
		{
			while (c.m_Stack.Count > 0)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					c.m_Done = true;
					Report(e);
					return;
				}
				if (!more)
				{
					c.m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Waiting = y;
				c.m_YieldFrame = Time.frameCount;
				c.m_YieldAtEndOfFrame = s_InEndOfFrame;
				if (y is WaitForSeconds w)
					c.m_ResumeAt = Time.time + w.m_Seconds;
				else if (y is WaitForSecondsRealtime r)
					c.m_ResumeAt = Time.unscaledTime + r.m_Seconds;
				return;
			}
			c.m_Done = true;
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			obj.m_DestroyPending = true;
			s_Destroys.Add((obj, Time.time + Mathf.Max(0f, delay)));
		}

		private static void RunDestroys()
		{
			foreach (var entry in s_Destroys.ToArray())
				if (entry.at <= Time.time)
				{
					s_Destroys.Remove(entry);
					if (Object.IsAlive(entry.obj))
						entry.obj.DestroyNow();
				}
			Live();
		}
	}
}
