using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace Melnelin
{
	/// <summary>
	/// The game's sound, played through FMOD: one-shot sounds (paths with or without "event:/"),
	/// sounds with parameters, and the music, where the request with the highest priority in a frame wins.
	/// Volumes come from the settings; the music bus is ducked for a while under alerts and stingers.
	/// </summary>
	public class AudioManager : MonoBehaviour
	{
		public enum FloorType
		{
			Dirt,
			Metal,
			Wood,
			Sand,
			Grass
		}

		private const string MusicBus = "bus:/Music";
		private const string SoundBus = "bus:/SFX";
		private const float DuckVolume = 0.3f;

		public StudioEventEmitter MusicEmitter;

		private readonly Dictionary<string, StudioEventEmitter> _soundEmitters = new Dictionary<string, StudioEventEmitter>();
		private int _musicPriority;
		private int _musicFrame = -1;
		private float _musicVolume = 1f;
		private float _muted;
		private float _duckTimer;
		private FloorType _playerFloor;

		private static string EventPath(string path) => path.StartsWith("event:") ? path : "event:/" + path;

		public void PlaySound(string path)
		{
			if (path.StartsWith("player/"))
			{
				PlaySound(path, null);
				return;
			}
			RuntimeManager.PlayOneShot(EventPath(path));
		}

		/// <summary>Plays a sound with FMOD parameters (player sounds also get the floor the player stands on).</summary>
		public void PlaySound(string path, Dictionary<string, float> parameters)
		{
			path = EventPath(path);
			if (!_soundEmitters.TryGetValue(path, out StudioEventEmitter emitter))
			{
				emitter = gameObject.AddComponent<StudioEventEmitter>();
				emitter.Event = path;
				_soundEmitters[path] = emitter;
			}
			if (path.StartsWith("event:/player/"))
				emitter.SetParameter("Floor", (int)_playerFloor);
			if (parameters != null)
				foreach (KeyValuePair<string, float> p in parameters)
					emitter.SetParameter(p.Key, p.Value);
			emitter.Play();
		}

		public void PlayUIClick() => PlaySound("ui/click");

		public void PlayUIHover() => PlaySound("ui/hover");

		/// <summary>Asks for a music ("path" or "path,param=value,..."); each frame the highest priority asked for plays.</summary>
		public void SetMusic(string music, int priority)
		{
			if (UnityEngine.Time.frameCount == _musicFrame && priority < _musicPriority)
				return;
			_musicFrame = UnityEngine.Time.frameCount;
			_musicPriority = priority;
			string[] parts = music.Split(',');
			string path = EventPath(parts[0]);
			if (MusicEmitter.Event != path || !MusicEmitter.IsPlaying())
			{
				MusicEmitter.Stop();
				MusicEmitter.Event = path;
				SetParams(parts);
				MusicEmitter.Play();
			}
			else
			{
				SetParams(parts);
			}
		}

		private void SetParams(string[] parts)
		{
			for (int i = 1; i < parts.Length; i++)
			{
				string[] pair = parts[i].Split('=');
				MusicEmitter.SetParameter(pair[0], Game.FloatParse(pair[1]));
			}
		}

		public void SetMusicParams(Dictionary<string, float> parameters)
		{
			foreach (KeyValuePair<string, float> p in parameters)
				MusicEmitter.SetParameter(p.Key, p.Value);
		}

		/// <summary>Lowers the music for <paramref name="seconds"/>.</summary>
		public void SetMusicDuck(float seconds = 2f) => _duckTimer = Mathf.Max(_duckTimer, seconds);

		/// <summary>0 plays the music, 1 silences it.</summary>
		public void SetMusicMuted(float muted) => _muted = Mathf.Clamp01(muted);

		public void SetPlayerFloorMaterial(FloorType floorType) => _playerFloor = floorType;

		public void UpdateFromSettings()
		{
			RuntimeManager.GetBus(SoundBus).setVolume(Volume(Settings.Id.SoundVolume));
			_musicVolume = Volume(Settings.Id.MusicVolume);
		}

		private static float Volume(Settings.Id id)
		{
			int value = Game.Settings.GetSettingInt(id);
			return value < 0 ? 1f : value / 100f;
		}

		private void Update()
		{
			_duckTimer = Mathf.MoveTowards(_duckTimer, 0f, UnityEngine.Time.unscaledDeltaTime);
			RuntimeManager.GetBus(MusicBus).setVolume(_musicVolume * (1f - _muted) * (_duckTimer > 0f ? DuckVolume : 1f));
		}
	}
}
