/*
 * Shows a fixed, seeded set of props at one map location and refills its encounter points with
 * fresh encounters each in-game day. GeneratePermanent is called with allow flags; it hides every
 * prop, then seeds the random generator from the object name and position, so the same landmark at
 * the same spot always shows the same radio, vending machine and one or two other props.
 * GenerateSeasonal seeds from name, position and day, clears everything under each encounter point
 * and spawns one or two shuffled encounter prefabs on shuffled points. Update calls
 * GenerateSeasonal again when the day changes, but only while the player is more than 300 units
 * away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Landmark points with pre-defined radio/vending machines that can be seasonal or permanent
    /// </summary>
    public class Landmark: MonoBehaviour
    {
        /// <summary>
        /// radio empty spot (one max)
        /// </summary>
        public GameObject Radio;

        /// <summary>
        /// vending machine empty spot (one max)
        /// </summary>
        public GameObject VendingMachine;

        /// <summary>
        /// permanent empty spots (up to two on map will show up)
        /// </summary>
        public List<GameObject> Permanent;

        /// <summary>
        /// random encounter container (no more than two will spawn)
        /// </summary>
        public Transform EncounterPointContainer;


        /// <summary>
        /// Day for which encounters were last spawned; Update compares it with the current day to
        /// decide whether to regenerate.
        /// </summary>
        public int LastGeneratedDay;
        /// <summary>
        /// Flags as last passed to GeneratePermanent.
        /// </summary>
        public bool RadioAllowed, VendingAllowed;


        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            int day = Game.Time.Day;
            // While the player stays within 300 units, this check repeats every frame, and
            // regeneration happens as soon as they move away.
            if(LastGeneratedDay != day && Vector2.Distance(transform.position,Game.Player.transform.position) > 300f)
                GenerateSeasonal();
        }

        /// <summary>
        /// With permanent false the list stays empty and nothing is hidden; with true, the radio,
        /// the vending machine and every Permanent entry are deactivated.
        /// </summary>
        private void HideAll(bool permanent = false)
        {
            var gameObjects = new List<GameObject>();
            if(permanent)
            {
                gameObjects.AddRange(new List<GameObject>()
                {
                    Radio,
                    VendingMachine
                });
                gameObjects.AddRange(Permanent);
            }
            for(int i = 0; i < gameObjects.Count; i++)
            {
                // Unity's object truth test skips unassigned or destroyed entries.
                if(gameObjects[i])
                    gameObjects[i].SetActive(false);
            }
        }

        public void GeneratePermanent(bool radio = false, bool vendingMachine = false)
        {
            RadioAllowed = radio;
            VendingAllowed = vendingMachine;
            HideAll(true);
            // Reseeding here makes the picks below depend only on name and position, not on
            // earlier random calls.
            Utils.setRandomSeed(name + transform.position.x.ToString() + transform.position.y.ToString());
            int permanents = 0;
            if (radio && Radio)
                permanents+= Show(Radio);
            if (vendingMachine && VendingMachine)
                permanents+= Show(VendingMachine);
            if (Permanent.Count > 0)
            {
                int maxPermanents = 2;
                // The integer Random.Range excludes its maximum, so with five entries Range(1,3)
                // gives 1 or 2, and with one entry Range(1,2) always gives 1.
                int count = Random.Range(1,Mathf.Min(maxPermanents+1,Permanent.Count+1));
                // Only the copy is passed to Shuffle, so the order of the serialized Permanent
                // list is not what gets shuffled.
                var shuffle = new List<GameObject>(Permanent);
                shuffle = Utils.Shuffle<GameObject>(shuffle);
                for (int i=0; i<count; i++)
                    permanents += Show(shuffle[i]);
            }
        }
        
        /// <summary>
        /// Each child of the container is an encounter point; only the objects under each point are
        /// destroyed, so the points stay available for the next spawn.
        /// </summary>
        private void ClearSeasonals()
        {
            if(EncounterPointContainer != null)
            {
                // wipe existing
                for (int p = 0; p < EncounterPointContainer.childCount; p++)
                    DestroyChildren(EncounterPointContainer.GetChild(p));
            }
        }

        private void DestroyChildren(Transform parent)
        {
            for(int i = parent.childCount - 1; i >= 0; i--)
                Destroy(parent.GetChild(i).gameObject);
        }

        public void GenerateSeasonal()
        {
            // Recording the day first stops Update from triggering again; including it in the seed
            // gives each day different but repeatable picks.
            LastGeneratedDay = Game.Time.Day;
            Utils.setRandomSeed(name + transform.position.x.ToString() + transform.position.y.ToString() + LastGeneratedDay.ToString());
            ClearSeasonals();
            // spawn new
            var encounters = Game.CurrentRoom.Grid.Encounters;
            if(EncounterPointContainer != null && encounters.Count > 0)
            {
                int maxSeasonals = 2;
                // One or two encounters, and never more than the grid lists: with a single
                // encounter the result is always 1.
                int count = Random.Range(1,Mathf.Min(maxSeasonals+1,encounters.Count+1));
                encounters = Utils.Shuffle<GameObject>(encounters);
                var pickedPoints = new List<Transform>();
                for (int p = 0; p < EncounterPointContainer.childCount; p++)
                    pickedPoints.Add(EncounterPointContainer.GetChild(p));
                pickedPoints = Utils.Shuffle<Transform>(pickedPoints);
                // Stops at whichever runs out first, the chosen count or the points; a container
                // with no points spawns nothing.
                for(int g = 0; g < count && g < pickedPoints.Count; g++)
                    SpawnEncounter(encounters[g],pickedPoints[g]);
            }
        }

        private void SpawnEncounter(GameObject prefab, Transform point)
        {
            var dupe = Utils.duplicate(prefab, point, false);
            // Zeroing local position and rotation puts the encounter exactly on its point, facing
            // the same way as the point.
            dupe.transform.localPosition = Vector3.zero;
            dupe.transform.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Returns 1 when it enables an object and 0 for null, so callers can add the results up.
        /// </summary>
        private int Show(GameObject gameObject)
        {
            if(gameObject == null)
                return 0;
            gameObject.SetActive(true);
            return 1;
        }
    }
}
