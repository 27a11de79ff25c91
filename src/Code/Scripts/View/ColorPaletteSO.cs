/*
 * A Unity asset holding a list of integer-Id colours, made from the Data menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	[CreateAssetMenu(fileName = "ColorPalette", menuName = "Data/Color Palette", order = 2)]
	public class ColorPaletteSO : ScriptableObject
	{
		public List<NamedColor> Colors;
	}
}
