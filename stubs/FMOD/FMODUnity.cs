// Stand-in for the FMOD Unity integration (pre-2.2, namespace FMODUnity): nothing sounds; every event the
// game starts is recorded, with its parameters, in RuntimeManager.Played for tests to read.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class EventRefAttribute : PropertyAttribute { }

	/// <summary>Stand-in only: an event started by the game, with the parameters set when it started.</summary>
	public sealed class PlayedEvent
	{
		public string Path;
		public Dictionary<string, float> Parameters;
		/// <summary>The emitter that played it; null for a one-shot.</summary>
		public StudioEventEmitter Emitter;
	}

	public static class RuntimeManager
	{
		private static readonly Dictionary<string, Bus> s_Buses = new Dictionary<string, Bus>();
		internal static readonly HashSet<StudioEventEmitter> s_Playing = new HashSet<StudioEventEmitter>();

		/// <summary>Stand-in only: every event started, oldest first.</summary>
		public static List<PlayedEvent> Played { get; } = new List<PlayedEvent>();

		/// <summary>Stand-in only: forgets the played events, the buses and what is playing.</summary>
		public static void Reset()
		{
			Played.Clear();
			s_Buses.Clear();
			s_Playing.Clear();
		}

		public static void PlayOneShot(string path)
		{
			Played.Add(new PlayedEvent { Path = path, Parameters = new Dictionary<string, float>() });
		}

		public static Bus GetBus(string path)
		{
			if (!s_Buses.TryGetValue(path, out Bus bus))
				s_Buses[path] = bus = new Bus(path);
			return bus;
		}
	}

	public class StudioEventEmitter : MonoBehaviour
	{
		[EventRef] public string Event;

		/// <summary>Stand-in only: the parameters as last set.</summary>
		public Dictionary<string, float> Parameters { get; } = new Dictionary<string, float>();

		/// <summary>Stand-in only: true from Play until Stop or a bus's stopAllEvents.</summary>
		public bool IsPlaying() => RuntimeManager.s_Playing.Contains(this);

		public void Play()
		{
			RuntimeManager.Played.Add(new PlayedEvent { Path = Event, Parameters = new Dictionary<string, float>(Parameters), Emitter = this });
			RuntimeManager.s_Playing.Add(this);
		}

		public void Stop() => RuntimeManager.s_Playing.Remove(this);

		public void SetParameter(string name, float value) => Parameters[name] = value;
	}
}
