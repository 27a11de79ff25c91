/*
 * Holds shared prefabs, sprites and per-character face sets as a ScriptableObject. Both face
 * lookups scan Faces in list order and return the first entry that resolves the character and
 * tags, together with that entry's audio, so earlier entries win when several match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
    public class IconData : ScriptableObject {
        public GameObject m_FogOfWarPrefab;
        public AnimationCurve m_ZiplineSpeed;
        public GameObject m_GlowplantParticles;
        public GameObject m_ItemSparklePrefab;
        public Sprite MissingCart;
        public Sprite Machine;
        public List<Faces> Faces;
        public List<CharacterName> CharacterRenames;
        public GameObject TalkMarkerPrefab;
        public GameObject TalkMarkerBackerPrefab;
        public List<GameObject> CampEncounters;

        public GameObject GetFacePrefab(string characterName, out TextType.CharacterAudio audio, List<string> tags = null) {
            audio = null;
            GameObject prefab = null;
            for (int i = 0; i < Faces.Count; i++) {
                prefab = Faces[i].GetFacePrefab(characterName, tags);
                if (prefab != null) {
                    audio = Faces[i].Audio;
                    return prefab;
                }
            }
            return null;
        }

        /// <summary>
        /// If no face set matches and the tags include fixable, the Machine sprite from
        /// Game.IconData stands in, and audio stays null.
        /// </summary>
        public Sprite GetSimpleSprite(string characterName, out TextType.CharacterAudio audio, List<string> tags = null) {
            Sprite sprite = null;
            audio = null;
            for (int i = 0; i < Faces.Count; i++) {
                sprite = Faces[i].GetFace(characterName, tags);
                if (sprite != null) {
                    audio = Faces[i].Audio;
                    return sprite;
                }
            }
            if (sprite == null && tags != null && tags.Contains("fixable")) {
                sprite = Game.IconData.Machine;
            }
            return sprite;
        }

        [System.Serializable()]
        public class CharacterName {
            public string Name;
            public string DisplayName;
        }

        [System.Serializable()]
        public class PointIcons {
            public string guid;
            public Sprite sprite;
        }

    }
}
