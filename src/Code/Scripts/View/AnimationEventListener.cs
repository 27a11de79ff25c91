/*
 * Receives animation events and turns them into game actions: global or emitter-local sounds,
 * vibration, named triggers, and a string callback for whoever sets onEvent. The legacy Animation
 * on the same object is looked up in Awake for Pause, and the nearest parent StudioEventEmitter in
 * Start for SoundLocal.
 */
using System;
using FMODUnity;
using UnityEngine;

namespace Melnelin
{
	public class AnimationEventListener : MonoBehaviour
	{
		public delegate void OnAnimationEventDelegate(string eventName);

		string _cachedSoundName = string.Empty;
		Animation m_Animation;
		StudioEventEmitter _parentEmitter;
		string _cachedEventName;

		public OnAnimationEventDelegate onEvent { get; set; }

		void Awake()
		{
			m_Animation = GetComponent<Animation>();
		}

		void Start()
		{
			_parentEmitter = GetComponentInParent<StudioEventEmitter>();
		}

		public void Pause()
		{
			foreach (AnimationState state in m_Animation)
				state.speed = 0f;
		}

		public void Sound(string soundName)
		{
			// When the game's audio system exists it handles the name; otherwise the name is
			// played directly as an FMOD one-shot, prefixed with event:/ when it lacks that.
			if (Game.Instance != null && Game.Audio != null)
			{
				Game.Audio.PlaySound(soundName);
				return;
			}
			
			if (!soundName.StartsWith("event:"))
			{
				soundName = "event:/" + soundName;
			}
			RuntimeManager.PlayOneShot(soundName);
		}

		public void SoundLocal(string soundName)
		{
			if (_parentEmitter != null)
			{
				if (!_cachedSoundName.Equals(soundName))
				{
					if (!soundName.StartsWith("event:"))
					{
						soundName = "event:/" + soundName;
					}
					_cachedEventName = soundName;
				}

				// The emitter is stopped and re-pointed only when the event differs, so repeated
				// calls with the same sound just play it again.
				if (_parentEmitter.Event != _cachedEventName)
				{
					_parentEmitter.Stop();
					_parentEmitter.Event = _cachedEventName;
				}

				_parentEmitter.Play();
			}
		}

		public void OnEvent(string eventName)
		{
			if (onEvent != null)
			{
				onEvent(eventName);
			}
		}

		public void Vibrate(float duration)
		{
			GameInput.Vibrate(0.5f, duration);
		}

		public void Trigger(string trigger)
		{
			Game.Trigger(trigger);
		}
	}
}
