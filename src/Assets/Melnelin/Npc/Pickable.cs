/*
 * Places a collectible item in the world. On start it adds a sparkle effect and registers a map
 * point. Interacting gives the player the item named by m_ItemID and deactivates the object, so it
 * cannot be picked up again.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Melnelin{
	//----------------------------------------------------------------
	public class Pickable : Interactive {

		public string m_ItemID;
		private GameObject m_Sparkle;

		void Start () {
			// create sparkle graphic
			m_Sparkle = Utils.duplicate (Game.IconData.m_ItemSparklePrefab, transform, false);
			m_Sparkle.transform.position = transform.position;

			// add map trigger
			MapPoint.Create(this, GetLabel(), T.Fn("fn_map_pickable_description") );
		}
		public override void Interact(){
			base.Interact ();

			Game.Player.AddItem(m_ItemID, true);
			gameObject.SetActive(false);
		}
	}
}
