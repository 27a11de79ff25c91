using UnityEngine;

namespace Melnelin
{
	/// <summary>Tints what the shadows camera renders.</summary>
	public class ShadowCameraPostprocess : MonoBehaviour
	{
		[SerializeField]
		private Material _material;

		public Color ShadowColor
		{
			set => _material.SetColor("_ShadowColor", value);
		}
	}
}
