using UnityEngine;

namespace Melnelin
{
	/// <summary>How lights follow the music's beat.</summary>
	[CreateAssetMenu(fileName = "AudioSyncProfile", menuName = "Data/Audio Sync Profile", order = 2)]
	public class AudioSyncProfileSO : ScriptableObject
	{
		public float BeatsPerMinute = 120f;
	}
}
