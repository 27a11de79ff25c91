using System;
using UnityEngine;

namespace Melnelin
{
	/// <summary>A kind of cargo the drones store, deliver and pick up.</summary>
	[Serializable]
	public class DeliverableData
	{
		public string Id;
		public bool Droppable;
		public string PickableIfToken;
		public string DeliveryPointId;
		public float DropRadius;
		public string DeliveryObstructedUnlessToken;
		public GameObject Prefab;
		public bool DestroyOnDelivered;

		public string GetName() => T.Obj("obj_" + Id);
	}
}
