using UnityEngine;

namespace Melnelin
{
	/// <summary>An area that asks for a music while the player is inside it.</summary>
	public class MusicTrigger : MonoBehaviour
	{
		/// <summary>
		/// Data only. This class has no behaviour of its own.
		/// </summary>
		public bool OnPlayerEnter;
		public string Music;
		public int Priority;
	}
}
