/*
 * Pairs an integer Id with a Color; serialisable so Unity stores it inside assets.
 */
using System;
using UnityEngine;

namespace Melnelin
{
	[Serializable]
	public class NamedColor
	{
		public int Id;
		public Color Color;
	}
}
