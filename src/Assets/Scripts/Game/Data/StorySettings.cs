/*
 * Holds a list of named story points, each pairing a scene room and a quest knot with item and
 * token lists. It also holds debug fields for a start slot and a start point index, plus flags for
 * continuing from a save, ignoring the version, and an idle screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Melnelin
{
    public class StorySettings : ScriptableObject
    {
        [SerializeField]
        public List<StoryPoint> points;
        [SerializeField]
        public string debugStartSlot;
        [SerializeField]
        public bool continueFromSave;
        [SerializeField]
        public bool ignoreVersion;

        public bool IdleScreen;
        
        [SerializeField]
        public int debugStartPoint = -1;

        [Serializable]
        public class StoryPoint
        {
            [SerializeField]
            public string name;
            [Tooltip("SceneName/EntryName")]
            [SerializeField]
            public String sceneRoom;
            [Tooltip("QuestName/KnotName")]
            [SerializeField]
            public String questKnot;
            [Tooltip("Items")]
            public List<string> items;
            [Tooltip("Tokens")]
            public List<string> tokens;
        }
    }
}
