using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Faces : ScriptableObject
    {
        public List<Sprite> Sprites;
        public List<GameObject> Prefabs;
        public TextType.CharacterAudio Audio = new TextType.CharacterAudio();

        /// <summary>
        /// E.g. collection "Elena", name "Elena", tags [worried]: tries worried, Elena_worried,
        /// Elena_normal, normal, Elena. If the collection differs, it tries only Elena_worried,
        /// Elena_normal, Elena.
        /// </summary>
        public Sprite GetFace(string characterName, List<string> tags)
        {
            Sprite sprite = null;

            bool isMatch = IsCollectionMatch(characterName);

            // Magic order of precedence for faces
            // If the collection (name of this Faces object) matches the characterName, we have to go from most specific (tagged emotion) to least specific (name only)
            // If the collection doesn't match the name, we search directly for character name with the tag, or just the tag, ignoring the extra face layers
            // Explicit is _normal, so normal tag would catch anything that doesn't match, but a name-only tag would catch something like person_actually_smiling -> normal, but person -> person

            // Store face priority
            List<string> names = new List<string>();
            if (tags != null)
            {
                for (int i = 0; i < tags.Count; i++)
                {
                    string tag = tags[i];

                    if (isMatch)
                    {
                        names.Add(tag);
                    }

                    // For instance, totalElenaSavior_worried
                    names.Add(characterName + "_" + tag);
                }
            }

            // Then default emotion
            names.Add(characterName + "_normal");

            // Then name by itself if character matches
            if (isMatch)
            {
                names.Add("normal");
            }

            // Default to character name
            names.Add(characterName);

            // Go through the priority list and see if we can find a matching sprite
            for (int i = 0; i < names.Count; i++)
            {
                sprite = GetSprite(names[i]);
                if (sprite != null)
                    return sprite;
            }

            return null;
        }

        private string GetShortname(string name)
        {
            // Names compare without spaces or underscores and ignoring case, so "Elena_worried"
            // matches "elena worried".
            return name.Replace(" ", "").Replace("_", "");
        }

        private Sprite GetSprite(string name)
        {
            string test = GetShortname(name);

            for (int i = 0; i < Sprites.Count; i++)
            {
                Sprite sprite = Sprites[i];

                // Null entries are logged and skipped rather than stopping the search.
                if (sprite == null)
                {
                    Debug.Log("Missing face " + name + " in " + this.name);
                    continue;
                }

                if (GetShortname(sprite.name).Equals(test, System.StringComparison.OrdinalIgnoreCase))
                {
                    return sprite;
                }
            }

            return null;
        }

        private GameObject GetPrefab(string name)
        {
            string test = GetShortname(name);

            for (int i = 0; i < Prefabs.Count; i++)
            {
                GameObject prefab = Prefabs[i];
                if (GetShortname(prefab.name).Equals(test, System.StringComparison.OrdinalIgnoreCase))
                {
                    return prefab;
                }
            }

            return null;
        }

        // Name of this collection contains the character name, not the reverse
        private bool IsCollectionMatch(string name)
        {
            string shortname = GetShortname(name);
            string collectionShortname = GetShortname(this.name);
            // The match is whole-name equality of shortnames, ignoring case.
            return shortname.Equals(collectionShortname, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null when Prefabs is empty or no tag names a prefab. Otherwise it returns the
        /// prefab for the first tag, in tag order, that names one. The character name alone never
        /// selects a prefab.
        /// </summary>
        public GameObject GetFacePrefab(string characterName, List<string> tags)
        {
            // Ignore any emotions
            if (!IsCollectionMatch(characterName))
                return null;

            // Go over list of tags and try to match to an emotion
            if (tags != null)
            {
                // if character match, check directly for emotions
                for (int i = 0; i < Prefabs.Count; i++)
                {
                    GameObject prefab = Prefabs[i];

                    // Compare
                    for (int j = 0; j < tags.Count; j++)
                    {
                        string tag = tags[j];
                        prefab = GetPrefab(tag);
                        if (prefab != null)
                            return prefab;
                    }
                }
            }

            return null;
        }
    }
}
