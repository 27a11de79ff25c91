using System;
using UnityEngine;

namespace Melnelin
{
	/// <summary>Calls OnBeatCallback on each beat of its sync profile's tempo.</summary>
	public class AudioSynced : MonoBehaviour
	{
		public AudioSyncProfileSO SyncProfile { private get; set; }

		public Action OnBeatCallback;

		private float _timer;

		private void Update()
		{
			_timer += Time.deltaTime;
			float beat = 60f / SyncProfile.BeatsPerMinute;
			while (_timer >= beat)
			{
				_timer -= beat;
				OnBeatCallback?.Invoke();
			}
		}
	}
}
