/*
 * A Unity asset, made from the Data menu, holding the list of drone cargo kinds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	[CreateAssetMenu(fileName = "DroneData", menuName = "Data/Drone Data", order = 2)]
	public class DroneDataSO : ScriptableObject
	{
		public List<DeliverableData> Deliverables;
	}
}
