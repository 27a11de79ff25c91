/*
 * Maps each tape item id to a scene name and a portal name, with the records listed on a
 * ScriptableObject asset created from the Data menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [System.Serializable]
    public class TapeSceneData
    {
        public string   TapeItemId;
        public string   SceneName;
        public string   PortalName;
    }

    [CreateAssetMenu(fileName = "TapeSceneData", menuName = "Data/Tape Scene Data", order = 2)]
    public class TapeSceneSO : ScriptableObject
    {
        public List<TapeSceneData> Tapes;
    }
}
