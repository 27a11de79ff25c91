/*
 * Builds a character portrait in the UI. buildFace first destroys any earlier face prefab, then
 * tries a prefab from IconData, which replaces the layer container. Otherwise it uses a simple
 * sprite with an optional tag-chosen material, and if there is none, procedural layers from
 * FaceBuilderLibrary. Layers are pooled copies of m_LayerTemplate. Tag effects are copies of the
 * children recorded in Awake, and they pile up until ResetEffects clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Melnelin
{
    public class FaceBuilder : MonoBehaviour
    {
        /// <summary>
        /// One image layer: a sprite and its tint.
        /// </summary>
        public class FaceLayerConfig
        {
            public Sprite sprite;
            public Color color;
            public FaceLayerConfig(Sprite sprite, Color color)
            {
                this.sprite = sprite;
                this.color = color;
            }
        }

        public Image m_LayerTemplate;
        public GameObject LayerContainer;
        public List<Material> AllInOneMaterials;

        private PoolGameObjects<Image> m_Layers;
        private RectTransform m_RectTransform;
        /// <summary>
        /// Live effect copies, destroyed by ResetEffects.
        /// </summary>
        private List<GameObject> _effects = new List<GameObject>();
        /// <summary>
        /// Children recorded in Awake that act as templates for effects.
        /// </summary>
        private List<GameObject> _effectLib = new List<GameObject>();
        private GameObject _facePrefab;

        void Awake()
        {
            // The template is hidden so only its pooled copies appear.
            m_LayerTemplate.gameObject.SetActive(false);

            m_Layers = new PoolGameObjects<Image>(m_LayerTemplate);
            m_RectTransform = GetComponent<RectTransform>();

            // Record effects in the scene as a master library
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                _effectLib.Add(child.gameObject);
            }
        }

        public RectTransform rectTransform { get { return m_RectTransform; } }

        public void buildFace(string characterName, out TextType.CharacterAudio audio, List<string> tags = null)
        {
            audio = null;

            // If there was a prefab, destroy it first
            if (_facePrefab != null)
            {
                // Destroy takes effect at the end of the frame, so the prefab is deactivated first
                // to hide it at once.
                _facePrefab.SetActive(false);
                Destroy(_facePrefab);
                _facePrefab = null;
            }

            // First try to produce a face prefab
            GameObject prefab = Game.IconData.GetFacePrefab(characterName, out audio, tags);
            if (prefab != null)
            {
                LayerContainer.SetActive(false);
                _facePrefab = prefab.duplicate(LayerContainer.transform.parent, true);
                return;
            }
            else
            {
                if (LayerContainer != null)
                    LayerContainer.SetActive(true);
            }

            // Next, look for a simple face idenfified by the name/tag combination
            Sprite simple = Game.IconData.GetSimpleSprite(characterName, out audio, tags);

            // Use the convention binding a list of all in one materials and face nick/emotion tags to determine if certain material should be used
            Material spriteMaterial = null;
            // The material is the first AllInOneMaterials entry whose name appears in tags.
            // Without tags, no material is used and no effects are added.
            if (tags != null)
            {
                for (int i = 0; i < AllInOneMaterials.Count; i++)
                {
                    if (tags.Contains(AllInOneMaterials[i].name))
                    {
                        spriteMaterial = AllInOneMaterials[i];
                        break;
                    }
                }

                // Show any effects associated with the face by tags
                UpdateEffects(tags);
            }

            // With no simple sprite, the face is generated from the character name through
            // FaceBuilderLibrary.getFace.
            if (simple != null)
                buildFace(simple, spriteMaterial);
            else
                buildFace(Game.FaceBuilderLibrary.getFace(characterName).faceLayers, spriteMaterial);
        }

        private void buildFace(Sprite sprite, Material spriteMaterial)
        {
            // A simple sprite becomes a single layer tinted white.
            buildFace(new FaceLayerConfig[] { new FaceLayerConfig(sprite, Color.white) }, spriteMaterial);
        }

        public void HideAll()
        {
            m_Layers.hideAll(0);
        }

        public void buildFace(FaceLayerConfig[] layers, Material spriteMaterial)
        {
            // Layer i uses pooled image i. A layer with a null sprite keeps its image inactive.
            HideAll();
            Image item;
            for (int i = 0; i < layers.Length; i++)
            {
                item = m_Layers.getItem(i);
                item.sprite = layers[i].sprite;
                item.gameObject.SetActive(item.sprite != null);
                item.color = layers[i].color;
                item.material = spriteMaterial;
            }
        }

        public void ResetEffects()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                _effects[i].SetActive(false);
                // Effects are deactivated before the deferred Destroy, so they vanish in the same
                // frame.
                Destroy(_effects[i]);
            }

            _effects.Clear();
        }

        private void UpdateEffects(List<string> tags)
        {
            // Duplicate lib effects that match the tag name
            for (int i = 0; i < _effectLib.Count; i++)
            {
                GameObject child = _effectLib[i];
                if (tags.Contains(child.name))
                {
                    // Each copy gets the source's anchored position and sibling index and a
                    // "_copy" suffix, so the copies can be told apart from library entries.
                    GameObject fx = Utils.duplicate(child.gameObject, null, false);

                    _effects.Add(fx);

                    fx.name = fx.name + "_copy";
                    ((RectTransform)fx.transform).anchoredPosition = ((RectTransform)child.transform).anchoredPosition;
                    fx.transform.SetSiblingIndex(child.transform.GetSiblingIndex());
                }
            }
        }
    }
}
