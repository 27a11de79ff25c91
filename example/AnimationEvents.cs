// The host's part of animation events: the events that the editor sets on legacy clips. When the Animation plays
// one of its clips, each event of that clip is sent to the AnimationEventListener (OnEvent) once the clip has run
// to the event's time; an Animation set to play automatically starts its first clip when it starts.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;

namespace Example
{
	public class AnimationEvents : MonoBehaviour
	{
		public Animation Animation;
		public AnimationEventListener Listener;
		public bool PlayAutomatically;
		public List<(string clip, float time, string name)> Events = new List<(string, float, string)>();

		private readonly Dictionary<string, float> m_Time = new Dictionary<string, float>();

		/// <summary>Gives the animation a clip of <paramref name="length"/> seconds with its events (name at time).</summary>
		public AnimationEvents Clip(string clip, float length, params (string name, float time)[] events)
		{
			Animation.AddClip(new AnimationClip { name = clip, length = length }, clip);
			foreach ((string name, float time) in events)
				Events.Add((clip, time, name));
			return this;
		}

		private void Start()
		{
			if (PlayAutomatically)
				Animation.Play();
		}

		private void LateUpdate()
		{
			foreach (AnimationState state in Animation)
			{
				m_Time.TryGetValue(state.name, out float last);
				float now = state.enabled ? state.time : last > 0f ? state.length : 0f;
				if (state.enabled && now < last)
					last = 0f;
				foreach ((string clip, float time, string name) in Events.ToArray())
					if (clip == state.name && time > last && time <= now)
						Listener.OnEvent(name);
				m_Time[state.name] = state.enabled ? now : 0f;
			}
		}
	}
}
