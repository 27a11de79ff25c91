using UnityEngine;

namespace Melnelin
{
	/// <summary>Shows the sprite of the field in the inspector.</summary>
	public class PreviewSpriteAttribute : PropertyAttribute
	{
	}
}
