// Stand-in for Unity's animation components. Nothing is drawn: the legacy Animation keeps its clips by
// name with a length, plays (a clip already playing goes on, as in Unity), queues and stops them, and a state
// ends once it has run its clip's length; a clip's events call their function on the scripts of the animated
// object as the state passes their time;
// the Animator keeps a parameter table and the current state, whose normalized time advances with the
// frames (each state is one second long unless the host or a test sets its length). Both advance after Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2
	}

	public sealed class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
		internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
	}

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
	}

	public sealed class AnimationState
	{
		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; }
		public string name { get; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length => clip.length;
		public float normalizedTime { get => length > 0f ? time / length : 1f; set => time = value * length; }
		public bool enabled { get; set; }

		public static implicit operator bool(AnimationState state) => state != null;
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		private static readonly List<Animation> s_Playing = new List<Animation>();

		public AnimationClip clip;
		private List<AnimationClip> m_Clips = new List<AnimationClip>();
		private List<string> m_Names = new List<string>();
		[NonSerialized] private List<AnimationState> m_States;
		[NonSerialized] private readonly Queue<string> m_Queued = new Queue<string>();

		static Animation()
		{
			EngineLoop.s_UpdateHooks.Add(() =>
			{
				foreach (Animation a in s_Playing.ToArray())
					a.Advance(Time.deltaTime);
			});
		}

		private List<AnimationState> States
		{
			get
			{
				if (m_States == null)
				{
					m_States = new List<AnimationState>();
					for (int i = 0; i < m_Clips.Count; i++)
						m_States.Add(new AnimationState(m_Clips[i], m_Names[i]));
				}
				return m_States;
			}
		}

		public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);

		public bool isPlaying => States.Any(s => s.enabled);

		/// <summary>Adds a clip under a name (the editor's clip list; the host and tests fill it).</summary>
		public void AddClip(AnimationClip clip, string newName)
		{
			m_Clips.Add(clip);
			m_Names.Add(newName);
			States.Add(new AnimationState(clip, newName));
			if (this.clip == null)
				this.clip = clip;
		}

		public bool Play() => clip != null && Play(States.FirstOrDefault(s => s.clip == clip)?.name ?? clip.name);

		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!");
				return false;
			}
			if (!state.enabled)
				state.time = 0f;
			foreach (AnimationState s in States)
				s.enabled = s == state;
			m_Queued.Clear();
			if (!s_Playing.Contains(this))
				s_Playing.Add(this);
			return true;
		}

		public void PlayQueued(string animation)
		{
			if (isPlaying)
				m_Queued.Enqueue(animation);
			else
				Play(animation);
		}

		public void Stop()
		{
			foreach (AnimationState s in States)
			{
				s.enabled = false;
				s.time = 0f;
			}
			m_Queued.Clear();
		}

		public void Sample() { }

		private void Advance(float dt)
		{
			if (m_Destroyed)
			{
				s_Playing.Remove(this);
				return;
			}
			if (!isActiveAndEnabled)
				return;
			foreach (AnimationState s in States.Where(s => s.enabled).ToArray())
			{
				float before = s.time;
				s.time += dt * s.speed;
				foreach (AnimationEvent e in s.clip.m_Events.Where(e => (e.time > before || e.time == 0f && before == 0f) && e.time <= s.time).ToArray())
					foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
						Messages.Send(mb, e.functionName, e.stringParameter);
				if (!s.enabled || s.time < s.length)
					continue;
				if (s.clip.wrapMode == WrapMode.Loop)
				{
					s.time = s.length > 0f ? s.time % s.length : 0f;
					continue;
				}
				s.enabled = false;
				s.time = 0f;
				if (m_Queued.Count > 0)
				{
					string next = m_Queued.Dequeue();
					var rest = m_Queued.ToArray();
					Play(next);
					foreach (string n in rest)
						m_Queued.Enqueue(n);
				}
			}
			if (!isPlaying)
				s_Playing.Remove(this);
		}

		public IEnumerator GetEnumerator() => States.ToArray().GetEnumerator();
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string m_Name;

		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public int shortNameHash => Animator.StringToHash(m_Name ?? "");
		public bool IsName(string name) => m_Name == name;
	}

	public sealed class Animator : Behaviour
	{
		private static readonly List<Animator> s_All = new List<Animator>();

		public float speed = 1f;
		public bool keepAnimatorStateOnDisable;
		[NonSerialized] private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		private Dictionary<string, float> m_Lengths = new Dictionary<string, float>();
		[NonSerialized] private string m_State;
		[NonSerialized] private float m_Time;
		[NonSerialized] private bool m_Stopped;

		/// <summary>The controller asset whose states Play switches between (the host gives one).</summary>
		public RuntimeAnimatorController runtimeAnimatorController;

		static Animator()
		{
			EngineLoop.s_UpdateHooks.Add(() =>
			{
				s_All.RemoveAll(a => a.m_Destroyed);
				foreach (Animator a in s_All.ToArray())
					if (a.isActiveAndEnabled && !a.m_Stopped && a.m_State != null)
						a.m_Time += Time.deltaTime * a.speed;
			});
		}

		internal override void OnAttached() => s_All.Add(this);

		/// <summary>Stand-in only: the length in seconds of a state (1 unless set).</summary>
		public void SetStateLength(string stateName, float length) => m_Lengths[stateName] = length;

		private float Length => m_State != null && m_Lengths.TryGetValue(m_State, out float l) ? l : 1f;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name)
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		/// <summary>Switches to the state from its start; the state already playing goes on.</summary>
		public void Play(string stateName)
		{
			if (stateName != m_State)
				Play(stateName, -1, 0f);
			m_Stopped = false;
		}

		public void Play(string stateName, int layer) => Play(stateName);

		public void Play(string stateName, int layer, float normalizedTime)
		{
			m_State = stateName;
			m_Stopped = false;
			m_Time = normalizedTime * Length;
		}

		/// <summary>A hash of 0 replays the current state at <paramref name="normalizedTime"/>.</summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			m_Stopped = false;
			m_Time = normalizedTime * Length;
		}

		public void StopPlayback() => m_Stopped = true;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { m_Name = m_State, length = Length, normalizedTime = m_Time / Length };
		}

		public void SetBool(string name, bool value) => m_Parameters[name] = value;
		public bool GetBool(string name) => m_Parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetInteger(string name, int value) => m_Parameters[name] = value;
		public int GetInteger(string name) => m_Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
	}
}
