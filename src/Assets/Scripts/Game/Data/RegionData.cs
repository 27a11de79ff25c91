/*
 * Serializable region records, each an id, a scene and three visibility flags, collected in a list
 * on a ScriptableObject asset created from the Data menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [System.Serializable]
    public class RegionData
    {
        public string   Id;
        public string   Scene;

        public bool     AlwaysVisible;
        public bool     CaptionAlwaysVisible;
        public bool     OffScreen;
    }

    [CreateAssetMenu(fileName = "RegionData", menuName = "Data/Region Data", order = 2)]
    public class RegionDataSO : ScriptableObject
    {
        public List<RegionData> Regions;
    }
}
