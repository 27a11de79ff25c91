using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	/// <summary>The tape cases; the first is the case of a new slot.</summary>
	[CreateAssetMenu(fileName = "CassetteData", menuName = "Data/Cassette Data", order = 2)]
	public class CassetteDataSO : ScriptableObject
	{
		public List<CassetteCaseData> Data;
	}
}
