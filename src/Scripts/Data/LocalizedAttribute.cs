using UnityEngine;

namespace Melnelin
{
	/// <summary>Marks a field that holds a text key, for the inspector; the second flag marks "prompt:itemId" fields.</summary>
	public class LocalizedAttribute : PropertyAttribute
	{
		/// <summary>
		/// By default empty keys are rejected and the item-id form is off.
		/// </summary>
		public LocalizedAttribute(bool allowEmpty = false, bool withItemId = false)
		{
		}
	}
}
