using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	/// <summary>Save files shipped with the game, offered in the slot list.</summary>
	[CreateAssetMenu(fileName = "BuiltinSaves", menuName = "Data/Builtin Saves", order = 2)]
	public class BuiltinSaveSO : ScriptableObject
	{
		[Serializable]
		public class Slot
		{
			public TextAsset file;
			public string caption;
		}

		public List<Slot> Slots;
	}
}
