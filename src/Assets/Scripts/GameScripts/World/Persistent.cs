/*
 * Saves and restores an object's transform as a comma-separated record of x, y, z-rotation and a
 * room or floor name. Records are keyed by an id from game state or, for Global objects, by the
 * object's name. On Start the object loads its record. Global objects also register in the room's
 * Persistents list, and are disabled by a same-named duplicate or a NO_ token. On load, a record
 * naming a floor reparents the object under that floor, while a Global record naming another room
 * or the hidden room disables it.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Melnelin{

    // Persistent: invokes the save/load
	public class Persistent : MonoBehaviour, ISavable {

		public bool Global = false;
		public static readonly string HiddenRoom = "HIDDEN_ROOM";
		private string _id;
		public bool ResetOnStart { get; set; }

		public static bool OnTransformUpdated(Transform transform){
			Persistent persistent = transform.GetComponentInChildren<Persistent>();
			if (persistent == null || !persistent.enabled) {
				return false;
			}

			// Saves without clearing whenever the transform's subtree holds an enabled Persistent;
			// the method returns false whether it saved or not.
			persistent.Save(false);

			return false;
		}

		void Awake(){
			if(!Global){
				_id = Game.State.GetItemID(this);
			}
		}
		void Start(){

			if (ResetOnStart) {
				Save (true);
			}

			if (!Global) {
				Game.State.TryLoad (this, _id, false);
			} else {
				Game.State.TryLoad (this, this.name, true);

				if (Game.CurrentRoom.Persistents == null) {
					Game.CurrentRoom.Persistents = new List<Persistent> ();
				}
				// Of several Global objects with the same name in a room, only the first one
				// registered stays active.
				if (Game.CurrentRoom.Persistents.Exists (x => x.name == this.name)) {
					ForceDisable ();
				} else {
					Game.CurrentRoom.Persistents.Add (this);
				}
			}
		}

        void Update() {
            if (Global) {
                string token = "NO_" + name;
                if (Game.State.HasToken(token)) {
                    Debug.Log(name + " DISABLED BY TOKEN");
                    ForceDisable();
                }
            }
        }

        public static Floor FetchFloorFromData( string dataString ){
			string[] split = dataString.Split(new char[]{','});

			string floorName = null;
			Floor floor = null;
			// The fourth field holds either a floor name or a room name. It counts as a floor only
			// when a floor with that name exists in the current room.
			if (split.Length >= 4 && !string.IsNullOrEmpty(split[3]) ) {
				floorName = split [3];
				floor = Game.CurrentRoom.Floors.Find(x => x != null && x.name == floorName);
			}
			return floor;
		}
		public void LoadData(string dataString, Transform parent){

			string[] split = dataString.Split(new char[]{','});
			Floor floor = FetchFloorFromData( dataString );
			if (floor != null) {
				parent = floor.transform;
			}
			if (Global && floor == null) {
                string currentRoom = Game.CurrentRoom.GetSceneRoomName();

                // Example: a Global record 1.5,2,90,RoomB loaded in RoomA disables the object, as
                // does any record containing HIDDEN_ROOM.
                if (dataString.Contains(HiddenRoom) || ( split.Length >=4 && !string.IsNullOrEmpty(split[3]) && split[3] != currentRoom) ) {
                    Debug.Log(name + " DISABLED by persistence data " + dataString + " currentRoom " + currentRoom);
                    ForceDisable();
                    return;
                }    
            }

			// Rotation is always restored. Position and parenting are skipped for objects with a
			// Turnable component, matching GetSaveData, which writes a zero position and no name
			// for them.
			float z = Game.FloatParse(split[2]);
			transform.eulerAngles = new Vector3(0,0,z);

			if( gameObject.GetComponent<Turnable>() == null ){

				Vector2 v2 = new Vector2( Game.FloatParse(split[0]), Game.FloatParse(split[1]) );
				transform.position = parent.transform.TransformPoint( v2 );

				// PARENTING...
				Floor efloor = parent.GetComponentInParent<Floor>();
				Floor gfloor = transform.GetComponentInParent<Floor>();

				// if the parent is a floor, parent the gameObject
				if(efloor != null && !transform.IsChildOf(efloor.transform)){
					transform.SetParent(efloor.transform);
				}else if(efloor==null && gfloor!=null){
					transform.SetParent(parent);
				}
			}
		}

        void ForceDisable(){
            Game.CurrentRoom.Persistents.Remove( this );
            gameObject.SetActive(false);
        }

		public void Save(bool clear = false){
			if (Global) {
				Game.State.Save( this, this.name, clear, true );
			} else {
				Game.State.Save( this, _id, clear );
			}
		}
		public string GetSaveData(Transform parent){

			// POSITION
			Vector2 v2 = parent.InverseTransformPoint(transform.position);

			// ROTATION
			float z = transform.eulerAngles.z;

			string roomName = null;
			if( Global ){
                roomName = Game.CurrentRoom.GetSceneRoomName();
			}

			// PARENTING
			Floor floor = GetComponentInParent<Floor>();

			// A floor inside a ContentNest is not recorded, so the position stays relative to the
			// parent passed in.
			if( floor != null && floor.GetComponentInParent<ContentNest>() != null ){
				floor = null;
			}

			if( gameObject.GetComponent<Turnable>() != null ){
				v2 = Vector2.zero;
				roomName = null;
			}else if( floor != null ){
				v2 = floor.transform.InverseTransformPoint(transform.position);
				roomName = floor.name;
			}

			// Invariant culture keeps the decimal separator a dot, so commas separate only the
			// fields; a null name writes an empty fourth field.
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", 
				v2.x,
				v2.y,
				z, 
				roomName);
		}

		GameObject ISavable.gameObject {
			get {
				return base.gameObject;
			}
		}
		Transform ISavable.transform {
			get {
				return base.transform;
			}
		}
	}
}
