/*
 * Holds one location's data: an ID parsed from the numeric prefix of the object name, the
 * localized name looked up with that ID, and lists of bots and map points that other components
 * fill in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Location : MonoBehaviour
    {
        public Action OnZoneEntered;
        [FMODUnity.EventRef]
        public string Music;
        public Transform TaxiDrop;
        private List<Bot> _bots = new List<Bot>();
        public List<Bot> Bots => _bots;
        private List<MapPoint> _mapPoints = new List<MapPoint>();
        public List<MapPoint> MapPoints => _mapPoints;
        private int _id;
        public int ID => _id;
        public Zone Zone { get; set; }
        private TextStrings.Entry _displayName;
        public string DisplayName => _displayName != null? _displayName.Get(TextStrings.Language.UNDEFINED, false) : string.Empty;
        void Awake()
        {
            // A name without an underscore leaves ID 0 and no name entry, so DisplayName is empty.
            // A name like "12_Harbor" gives ID 12 and looks up "loc_12_name"; int.Parse throws if
            // the prefix is not a number.
            if (name.Contains("_"))
            {
                _id = int.Parse(name.Split('_')[0]);
                _displayName = Game.Text.Get(string.Format("loc_{0}_name", _id), TextStrings.Category.Locations, false);
            }
        }
    }
}
