using System;
using UnityEngine;

namespace Melnelin
{
	/// <summary>The tape case shown for the saves whose next scene is SceneFileName.</summary>
	[Serializable]
	public class CassetteCaseData
	{
		public string SceneFileName;
		public GameObject CasePrefab;
		public string CaseLabel;
	}
}
