using UnityEngine;

namespace Melnelin
{
	/// <summary>The lightmap overlay drawn over the scene; its shadow layer can be switched off.</summary>
	public class LightmapCombinedOverlay : MonoBehaviour
	{
		[SerializeField]
		private GameObject _shadows;

		public bool Shadows
		{
			set => _shadows.SetActive(value);
		}
	}
}
