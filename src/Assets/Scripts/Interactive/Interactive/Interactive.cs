/*
 * Base class for objects the player can interact with. It resolves a display label, either from a
 * text entry or from the raw Label or object name. It reports whether a prompt is shown and, on
 * interaction, fires a script trigger followed by an optional callback.
 */
using System;
using UnityEngine;

namespace Melnelin
{
    public class Interactive : MonoBehaviour
    {
        [Localized(true)]
        public string Label;
        public string Trigger;
        public bool NoInteraction { get; set; }
        public AnimationType InteractAnimation = AnimationType.Interact;
        public bool IsPromptShown { get; set; }
        public System.Action OnInteractCallback;

        protected TextStrings.Entry _nameEntry;
        private bool _fetchedEntry;

        public enum AnimationType
        {
            None,
            Interact,
            Face,
            Touch,
            Instant
        }

        public string GetLabel()
        {
            // The lookup is attempted only once, and _fetchedEntry stops a failed lookup from
            // repeating. Only labels containing an underscore are treated as text keys: "fn_door"
            // is looked up, "Door" is returned as is.
            if (_nameEntry == null && !_fetchedEntry)
            {
                _fetchedEntry = true;
                if (Label.Contains("_"))
                    _nameEntry = Game.Text.Get(Label);
            }
            // Fallback order: localized entry, then raw Label, then the GameObject name.
            if (_nameEntry != null)
                return _nameEntry.Get();
            else if (!string.IsNullOrEmpty(Label))
                return Label;
            else
                return name;
        }

        public virtual bool ShowPrompt()
        {
            return IsPromptShown;
        }

        public virtual void Interact()
        {
            // Without an explicit Trigger, the object name is used; e.g. an object named "Crate"
            // fires "interact_Crate".
            if (!string.IsNullOrEmpty(Trigger))
                Game.Trigger(Trigger);
            else
                Game.Trigger("interact_" + name);
            // The callback runs after the trigger, and subclasses such as Handle check it to skip
            // their own behavior.
            if (OnInteractCallback != null)
                OnInteractCallback();
        }

        public void Disable()
        {
            // For some strange reason Collider.enabled makes TradeInspect unaligned but this works
            enabled = false;
        }
    }
}
