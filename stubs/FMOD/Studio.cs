// Stand-in for FMOD.Studio (the FMOD Studio API): a bus keeps the volume set on it and counts stopAllEvents
// calls, which stop every playing emitter.
using FMODUnity;

namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE
	}

	public sealed class Bus
	{
		internal Bus(string path) { Path = path; }

		/// <summary>Stand-in only: the path given to RuntimeManager.GetBus.</summary>
		public string Path { get; }

		/// <summary>Stand-in only: the volume last set (1 at first).</summary>
		public float Volume { get; private set; } = 1f;

		/// <summary>Stand-in only: how many times stopAllEvents was called.</summary>
		public int StopAllCount { get; private set; }

		public void setVolume(float volume) => Volume = volume;

		public void stopAllEvents(STOP_MODE mode)
		{
			StopAllCount++;
			RuntimeManager.s_Playing.Clear();
		}
	}
}
