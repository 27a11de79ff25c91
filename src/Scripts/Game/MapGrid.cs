/*
 * Places the scene's locations on a 2x2 grid of quadrants, each split into 2x2 cells, giving 16
 * slots. The random generator is seeded from the scene name, so the layout repeats for the same
 * scene. Generate first fills slots: the two neighbour locations go on central tiles when the
 * world seed is 0, then locations holding zip stations go into separate quadrants, then the rest
 * go into whichever quadrant is emptiest. It then turns each slot into a world position with
 * jitter, moves the location there and runs its landmark generation. Init guards this so it runs
 * once, then links the zip stations into a ring.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// 2x2 grid that arranges the level's location randomly for each new game seed
    /// </summary>
    public class MapGrid : MonoBehaviour
    {
        public List<Location> NeighbourLocations;
        public List<Location> RandomLocations;
        public List<GameObject> Encounters;
        public Transform Center;
        private List<Location> locations;
        public ObstacleRandomFlip CentralT;
        public List<Melnelin.Landmark> Landmarks { get; private set; }
        /// <summary>
        /// Maps an index to a 2x2 coordinate, going round the square; it is used both for the
        /// quadrant (slotIndex / 4) and for the cell inside it (slotIndex % 4).
        /// </summary>
        private readonly List<Vector2Int> QuadrantCoords = new List<Vector2Int> {
            new Vector2Int(0,0),
            new Vector2Int(1,0),
            new Vector2Int(1,1),
            new Vector2Int(0,1),
        };
        /// <summary>
        /// Slots 13, 8, 7 and 2 are the four cells touching the grid centre, in order round it. For
        /// example, 13 is quadrant 3 (0,1), cell 1 (1,0), which gives
        /// (0,1000)+(500,0)+(250,250)=(750,1250).
        /// </summary>
        private readonly List<int> CentralTiles = new List<int>()
        {
            13,8,7,2
        };
        public List<Location> Locations => locations;

        /// <summary>
        /// Links a slot index to a location, with two 0..1 jitter factors that are filled in after
        /// all slots are assigned.
        /// </summary>
        private class LocationSlot
        {
            public int slotIndex;
            public float jitterX;
            public float jitterY;
            public Location location;
        }
        private bool generated = false;
        private List<ZipStation> _zipStations = new List<ZipStation>();
        public List<ZipStation> ZipStations => _zipStations;
        public void Start()
        {
            Init();    
        }
        /// <summary>
        /// Can be called before Start, and later calls do nothing; LinkZipStations needs the
        /// station list that Generate builds.
        /// </summary>
        public void Init()
        {
            if(generated)
                return;
            generated = true;
            Generate();  
            LinkZipStations();  
        }
        public void Generate()
        {
            string seedName = gameObject.scene.name + "mapgrid";
            Debug.Log("GRID BUILT " + seedName + " world "+Game.State.WorldSeed+" ====================");
            // The seed uses only the scene name; the world seed only appears in the log line.
            Utils.setRandomSeed(seedName);
            var quads = Utils.Shuffle<int>(new List<int>() { 0,1,2,3 });
            var randomizedLocations = new List<Location>(RandomLocations);
            randomizedLocations = Utils.Shuffle<Location>(randomizedLocations);
            locations = new List<Location>();
            
            // Stations are collected in the shuffled location order and locations without one are
            // removed; zipLocations maps each station back to its location.
            _zipStations = randomizedLocations.ConvertAll(x => x.GetComponentInChildren<ZipStation>());
            _zipStations.RemoveAll(x => x == null);
            var zipLocations = _zipStations.ConvertAll(x => x.GetComponentInParent<Location>());

            List<int> slots = new List<int>();
            // QuadrantCoords.Count * 4 = 16 slots, shuffled so that a Find by quadrant returns a
            // random cell in that quadrant.
            for (int i = 0; i < QuadrantCoords.Count * 4; i++)
                slots.Add(i);
            slots = Utils.Shuffle<int>(slots);

            List<LocationSlot> slotList = new List<LocationSlot>();

            int[] QuadrantSlotCount = new int[4];

            // always spawn these 2 at the center

            if(NeighbourLocations.Count > 0 && Game.State.WorldSeed == 0)
            {
                // A value of 0..3 sets the rotation of CentralT and picks two consecutive central
                // tiles. For example, 3 picks CentralTiles[3]=2 and CentralTiles[0]=13, in
                // quadrants 0 and 3. This reads the first two NeighbourLocations.
                int quadSlot = UnityEngine.Random.Range(0,4);
                CentralT.ForceFlip(quadSlot);
                int slot = quadSlot;
                int slotIndex = CentralTiles[slot];
                int slot2 = (quadSlot+1)%4;
                int slot2Index = CentralTiles[slot2];
                // Removing the taken slots keeps them from being reused, and the counts let the
                // balancing step below include them.
                slots.Remove(slotIndex);
                slots.Remove(slot2Index);
                QuadrantSlotCount[slotIndex / 4]++;
                QuadrantSlotCount[slot2Index / 4]++;
                slotList.Add(new LocationSlot() { slotIndex = slotIndex, location = NeighbourLocations[0]});
                slotList.Add(new LocationSlot() { slotIndex = slot2Index, location = NeighbourLocations[1]});
            }
            
            // 1. put locations with zipstations in different quadrants
            for (int i=0; i < zipLocations.Count; i++)
            {
                if(slotList.Exists(x => x.location == zipLocations[i]))
                    continue;
                for (int q=0; q < 4; q++)
                {
                    int quad = quads[q];
                    // Quadrants are tried in the shuffled order, and any quadrant that already
                    // holds a zip location is skipped. If all four do, this location gets no slot
                    // here and the next loop places it.
                    if(slotList.Exists(x => Mathf.FloorToInt(x.slotIndex / 4) == quad && zipLocations.Contains(x.location)))
                        continue;
                    int slot = slots.Find(x => Mathf.FloorToInt(x/4) == quad);
                    slots.Remove(slot);
                    slotList.Add(new LocationSlot() { slotIndex = slot, location = zipLocations[i]});
                    QuadrantSlotCount[quad]++;
                    break;
                }
            }
            
            // 2. spawn every room at a different quadrant (or random if all quadrants are taken) into the bigger circle
            for (int i=0; i < randomizedLocations.Count; i++)
            {
                var location = randomizedLocations[i];
                if(slotList.Exists(x => x.location == location))
                    continue;
                // Keeps quadrants even. For example, counts [2,1,1,2] give quadrant 1 or 2 at
                // random.
                int quad = GetEmptiestQuadrant(QuadrantSlotCount);        
                int slot = slots.Find(x => Mathf.FloorToInt(x / 4) == quad);
                slots.Remove(slot);
                slotList.Add(new LocationSlot() { slotIndex = slot, location = location});
                QuadrantSlotCount[quad]++;
            }
            
            // Jitter is drawn after all slots are set, in slotList order, so the same seed gives
            // the same jitter.
            for (int s = 0; s < slotList.Count; s++)
            {
                slotList[s].jitterX = UnityEngine.Random.value;
                slotList[s].jitterY = UnityEngine.Random.value;
            } 

            // A cell is 500 units and a quadrant 1000, so the grid spans 2000x2000. buffer is the
            // margin kept on each side of a cell, and padding is the default footprint.
            int cell = 500;
            int doubleCell = cell * 2;
            int buffer = 120;
            int padding = 150;
            // Two independently chosen pairs of quadrants: locations in the first pair may show a
            // radio, and those in the second a vending machine.
            List<int> firstPermanentQuads = Utils.Shuffle<int>(quads).GetRange(0,2);
            List<int> secondPermanentQuads = Utils.Shuffle<int>(quads).GetRange(0,2);
            Landmarks = new List<Melnelin.Landmark>();
            for (int i = 0; i < slotList.Count; i++)
            {
                var loc = slotList[i];
                Location location = loc.location;
                int position = Mathf.FloorToInt(loc.slotIndex / 4);
                int slot = loc.slotIndex % 4;
                // For example, slotIndex 6 is quadrant 1 (1,0) and cell 2 (1,1), which gives
                // (1000,0)+(500,500)+(250,250)=(1750,750), the cell's centre.
                Vector2 finalPos = new Vector2(QuadrantCoords[position].x, QuadrantCoords[position].y) * doubleCell;
                finalPos += new Vector2(QuadrantCoords[slot].x, QuadrantCoords[slot].y) * cell;
                finalPos += Vector2.one * cell / 2;

                var jitterSize = Vector2.one * padding;
                var zone = location.GetComponentInChildren<Zone>();
                if(zone != null)
                {
                    var col = zone.GetComponent<Collider2D>();
                    if(col != null)
                    {
                        // Subtracting the collider offset centres the zone's collider rather than
                        // the transform on the cell, and the collider's bounds become the
                        // footprint for jitter.
                        finalPos -= col.offset;
                        jitterSize = col.bounds.size;
                    }
                }

                // The window is the cell minus both buffers (260), minus the footprint, floored at
                // 0 and halved. A 150 footprint allows ±55 units; a zone 260 or wider gets no
                // jitter.
                var jitterWindow = Vector2.one*(cell-2*buffer);
                jitterWindow -= jitterSize;
                jitterWindow.x = Mathf.Max(0,jitterWindow.x);
                jitterWindow.y = Mathf.Max(0,jitterWindow.y);
                jitterWindow /=2; 
                var localJitter = new Vector2(Mathf.Lerp(-jitterWindow.x,jitterWindow.x,loc.jitterX), Mathf.Lerp(-jitterWindow.y,jitterWindow.y,loc.jitterY));
                finalPos += localJitter;

                locations.Add(location);
                location.transform.position = finalPos;
                var landmark = location.GetComponent<Melnelin.Landmark>();
                if (landmark)
                {
                    Landmarks.Add(landmark);
                    // Permanent props are chosen first, then the first day's encounters are
                    // spawned.
                    landmark.GeneratePermanent(firstPermanentQuads.Contains(position), secondPermanentQuads.Contains(position));
                    landmark.GenerateSeasonal();
                }
            }
        }

        /// <summary>
        /// Utility to find the quadrant with fewer slot filled (and pick a random empty one if not)
        /// </summary>
        private int GetEmptiestQuadrant(int[] locationsPerQuad)
        {
            // Starts above any real count; every quadrant tied at the lowest count is collected,
            // and one is picked at random.
            int lowest = 1000;
            List<int> selected = new List<int>();
            for (int i = 0; i < locationsPerQuad.Length; i++)
            {
                if(locationsPerQuad[i] < lowest)
                {
                    selected = new List<int>() { i };
                    lowest = locationsPerQuad[i];
                }
                else if(locationsPerQuad[i] == lowest)
                {
                    selected.Add(i);
                }
            }
            return selected.randomItem();
        }

        /// <summary>
        /// Finds X Locations in Grid that are closest to "from"
        /// </summary>
        public List<Location> GetNearLocations(int limitCount, Transform from)
        {
            // Sorts by 2D distance, drops locations within 150 units of from (such as the one it
            // is in), and keeps the closest limitCount; the list can be shorter if there are fewer
            // locations.
            var list = new List<Location>(locations);
            list.Sort((Location a, Location b) => Vector2.Distance(a.transform.position, from.position).CompareTo(Vector2.Distance(b.transform.position, from.position)));
            list.RemoveAll(x => Vector2.Distance(x.transform.position, from.position) < 150);
            if(list.Count > limitCount)
                list = list.GetRange(0,limitCount);
            return list;
        }

        public Location GetNearestLocation(Transform from)
        {
            return Utils.GetNearest(from.position, locations);
        }

        
        public ZipStation GetZipStation(int index)
        {
            // Wraps the index into 0..Count-1, so with four stations -1 becomes 3 and 4 becomes 0.
            // It then looks up the station by its own Index value, so it expects those values to
            // run 0..Count-1.
            index = (index + _zipStations.Count) % _zipStations.Count;
            return _zipStations.Find(x => x.Index == index);
        }
        /// <summary>
        /// Orientation is updated first. Then each station's post 0 is linked to the previous
        /// station's post 1, and its post 1 to the next station's post 0, closing a loop.
        /// </summary>
        private void LinkZipStations()
        {
            foreach (var zip in _zipStations)
                zip.UpdateOrientation();

            foreach (var zip in _zipStations)
            {
                var previous = GetZipStation(zip.Index - 1);
                var next = GetZipStation(zip.Index + 1);
                zip.Posts[0].SetOther(previous.Posts[1]);
                zip.Posts[1].SetOther(next.Posts[0]);
            }
        }
    }
}
