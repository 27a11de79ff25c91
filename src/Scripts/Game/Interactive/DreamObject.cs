/*
 * Wraps each scene object in a new instance of DreamObjectPrefab, created at the object's position
 * under the same parent and flagged Installed. The original disables itself, while the wrapper's
 * own Start collects the names of its animation clips. When the controlled object enters a
 * trigger, the wrapper plays one of those clips at random.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class DreamObject : MonoBehaviour
    {
        private Animation Animation;
        private List<string> Animations;

        public bool Installed { get; set; }
        public DreamObject Parent { get; set; }

        void Start()
        {
            if (!Installed)
            {
                GameObject parent = Instantiate(Game.Assets.DreamObjectPrefab);
                parent.transform.SetParent(transform.parent);
                parent.transform.position = transform.position;
                parent.name = Game.Assets.DreamObjectPrefab.name + "_" + name;

                Parent = parent.GetComponent<DreamObject>();
                Parent.Installed = true;

                transform.SetParent(parent.transform);
                enabled = false;

                // Text objects get an UpdateBySettings that applies the font setting, unless they
                // already have one.
                if (gameObject.GetComponent<TMPro.TMP_Text>() != null && gameObject.GetComponent<UpdateBySettings>() == null)
                    gameObject.AddComponent<UpdateBySettings>().ApplySettings(Settings.Id.Font, UpdateBySettings.ActionKind.SetFontFace);
            }
            else
            {
                Animation = GetComponent<Animation>();
                Animations = new List<string>();
                foreach (AnimationState state in Animation)
                    Animations.Add(state.name);
            }
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            // A wrapped object forwards the entry to its Parent, and a wrapper plays its own clip.
            // Entered depends on the clip list built in the Installed branch of Start.
            if (Game.Player.Controlled == collider.gameObject)
            {
                if (Parent)
                    Parent.Entered();
                else
                    Entered();
            }
        }

        public void Entered()
        {
            Animation.Play(Utils.randomItem(Animations));
        }
    }
}
