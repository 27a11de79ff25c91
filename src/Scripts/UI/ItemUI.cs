/*
 * Displays an inventory item. Create picks the item's own prefab or the shared base, copies it
 * under a parent, and loads the item into the copy. LoadItem puts one sprite on every skin image,
 * spawns named glow, dip and scent effects, and hooks the item's broken callback so rust visuals
 * follow its broken state. Other calls toggle interactivity, highlight colour, hover outline,
 * scale and sprite pivot, or apply a one-way greyed-out disabled state. Update applies the outline
 * every frame from the hover flag and the forced-outline flag.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections.Generic;
using Coffee.UIEffects;

namespace Melnelin
{
    public sealed class ItemUI : MonoBehaviour
    {
        [SerializeField] private Material MaterialUnidentified;
        [SerializeField] private Image skin;

        [SerializeField] private Mask mask;

        [SerializeField] private List<Image> skins;
        /// <summary>
        /// When true, the sprite already on the skin image is kept instead of the item's variant
        /// sprite.
        /// </summary>
        [SerializeField] private bool IsUsingCustomSkin = false;

        [SerializeField] private UIShadow outline;
        [SerializeField] private List<GameObject> effects;
        [SerializeField] private List<GameObject> brokenEffects;
        public UIEffect GrayscaleEffect;

        [SerializeField] private Animator holdAnimator;

        [SerializeField] private GameObject EffectContainerGlow;
        [SerializeField] private GameObject EffectContainerDip;
        [SerializeField] private GameObject EffectContainerScent;
        [SerializeField] private GameObject EffectContainerBroken;

        private RectTransform _rectTransform;
        private GuiSelectable _selectable;
        private Button _button;
        private bool _hovered = false;
        /// <summary>
        /// Set by SetForcedHighlight; it keeps the outline on without hover.
        /// </summary>
        public bool _isForcedOutline = false;

        [SerializeField] private Color InactiveColor = Color.white;

        /// <summary>
        /// Every effect made by SpawnEffect is tracked here so SetDisabled can turn them all off.
        /// </summary>
        private List<GameObject> _effectsSpawned;
        /// <summary>
        /// Created on the first broken display and only toggled after that, so repeated breaks
        /// reuse one particle object.
        /// </summary>
        private GameObject _brokenEffectParticles;

        public static ItemUI Create(Item data, Transform parent)
        {
            var prefab = Game.Assets.ItemBase;
            var customPrefab = data.data.Prefab;
            // An item with its own prefab overrides the shared base prefab.
            if (customPrefab != null)
            {
                prefab = customPrefab;
            }

            var itemObject = Utils.duplicate(prefab, parent, true);
            var itemUI = itemObject.GetComponent<ItemUI>();
            // LoadItem needs the effect list that Awake creates, because SpawnEffect adds to it.
            itemUI.LoadItem(data);
            return itemUI;
        }

        public Item Data { get; set; }
        public bool ShadowVisible { get; set; } = false;
        public Func<bool> OnUsed { get; set; }

        public RectTransform RectTransform { get { return this._rectTransform; } }
        public GuiSelectable Selectable { get { return this._selectable; } }

        private void Awake()
        {
            this._rectTransform = (RectTransform)this.transform;
            this._selectable = this.gameObject.GetComponent<GuiSelectable>();
            this._button = this.gameObject.GetComponent<Button>();
            this._effectsSpawned = new List<GameObject>();
        }

        private void Update()
        {
            // Recomputed every frame so the hover flag and the forced-outline flag can change
            // independently.
            this.outline.enabled = (this._hovered || this._isForcedOutline);
        }

        public void SetDisabled()
        {
            this.GrayscaleEffect.enabled = true;
            Utils.SetListActive(this.brokenEffects, false);
            // Child images named "face" each get their own UIEffect, with the mode, colour mode
            // and colour factor copied from GrayscaleEffect.
            foreach (var child in this.GrayscaleEffect.GetComponentsInChildren<Image>())
            {
                if (child.name == "face")
                {
                    var effect = child.gameObject.AddComponent<UIEffect>();
                    effect.effectMode = this.GrayscaleEffect.effectMode;
                    effect.colorMode = this.GrayscaleEffect.colorMode;
                    effect.colorFactor = this.GrayscaleEffect.colorFactor;
                }
            }
            this._button.enabled = false;
            this._selectable.enabled = false;
            if (this.skin != null)
            {
                this.skin.material = null;
            }

            // The event trigger is destroyed, not just disabled, so a later SetInteractive
            // re-enables the button and selectable but not the trigger's events.
            var eventTrigger = this.GetComponent<EventTrigger>();
            eventTrigger.enabled = false;
            Destroy(eventTrigger);

            foreach (var effect in this.effects)
            {
                effect.SetActive(false);
            }

            foreach (var effect in this._effectsSpawned)
            {
                effect.SetActive(false);
            }

            // Also hides the mask and the broken particles, and turns the broken effects list off
            // a second time.
            this.SetRustVisible(false);
        }

        public void SetHoldAnim(string anim)
        {
            if (string.IsNullOrEmpty(anim))
            {
                anim = "idle";
            }
            // Plays the state only when a different one is current, so calling this every frame
            // with the same name doesn't restart it. A null or empty name becomes "idle".
            if (this.holdAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != Animator.StringToHash(anim))
            {
                this.holdAnimator.Play(anim);
            }
        }

        #region Loading
        public void LoadItem(Item itemData)
        {
            this.Data = itemData;
            var tempSkinSprite = this.skin.sprite;

            if (!this.IsUsingCustomSkin)
            {
                tempSkinSprite = itemData.GetVariantSprite();
            }
            foreach (var skin in this.skins)
            {
                skin.sprite = tempSkinSprite;
                // Only pixels with alpha of at least 0.5 catch pointer hits, so transparent parts
                // of the sprite are click-through.
                skin.alphaHitTestMinimumThreshold = 0.5f;
                skin.SetNativeSize();
            }

            // Prefab-placed effects are hidden first. Each spawned effect is named from its type
            // plus the item's value; for example, a glow value of "Blue" looks for a prefab named
            // "glowBlue".
            Utils.SetListActive(this.effects, false);
            var glow = itemData.GetGlow();
            if (!string.IsNullOrEmpty(glow))
            {
                this.SpawnEffect("glow" + glow, this.EffectContainerGlow);
            }
            var dip = itemData.GetDip();
            if (!string.IsNullOrEmpty(dip))
            {
                this.SpawnEffect("dip" + dip, this.EffectContainerDip);
            }
            var scent = itemData.GetScent();
            if (!string.IsNullOrEmpty(scent))
            {
                this.SpawnEffect("scent" + scent, this.EffectContainerScent);
            }

            // The callback lets the item refresh the rust visuals when it breaks, and the call
            // below applies the current state right away.
            itemData.OnItemBrokenCallback = this.UpdateBrokenEffect;

            this.UpdateBrokenEffect();

            // Dreamtape items show fresh particles until the game state holds a token made of the
            // item id plus "Finished".
            if (itemData.data.TagList.Contains("dreamtape") && !Game.State.HasToken(itemData.id + "Finished"))
            {
                this.SpawnEffect("freshParticles", this.gameObject);
            }
        }

        public void SetUnidentified()
        {
            if (this.skin != null)
            {
                this.skin.material = MaterialUnidentified;
            }
        }

        public void UpdateBrokenEffect()
        {
            SetRustVisible(Data.IsBroken);
        }

        private void SetRustVisible(bool visible)
        {
            Utils.SetListActive(this.brokenEffects, visible);
            this.mask.enabled = visible;
            // The first broken display spawns the particles, later ones reactivate them, and
            // hiding deactivates them if they exist.
            if (visible && this._brokenEffectParticles == null)
            {
                this._brokenEffectParticles = this.SpawnEffect("brokenParticles", this.EffectContainerBroken);
            }
            else if (visible)
            {
                this._brokenEffectParticles.SetActive(true);
            }
            if (!visible && this._brokenEffectParticles != null)
            {
                this._brokenEffectParticles.SetActive(false);
            }
        }


        #endregion

        public void SetInteractive(bool interactive, float delay = 0f)
        {
            // A positive delay re-runs this method with zero delay when an empty tween sequence
            // completes. For example, SetInteractive(true, 0.5f) takes effect after half a second.
            if (delay > 0f)
            {
                DOTween.Sequence().SetDelay(delay).onComplete = delegate
                {
                    SetInteractive(interactive, 0f);
                };
            }
            else
            {
                this._button.interactable = interactive;
                this._selectable.enabled = interactive;
                // With raycasting off, the skin no longer receives pointer events.
                this.skin.raycastTarget = interactive;
            }
        }

        public void SetForcedHighlight(bool isForcedHighlight, bool isForcedOutline)
        {
            this._isForcedOutline = isForcedOutline;
            var colors = this._button.colors;
            // The disabled colour is white when highlighted and InactiveColor otherwise, so this
            // only shows while the button is not interactable.
            colors.disabledColor = isForcedHighlight ? Color.white : this.InactiveColor;
            this._button.colors = colors;
        }

        public void SetScale(bool increase)
        {
            // Tweens to 1.1 for increase or back to 1, over 0.1 seconds.
            float targetScale = increase ? 1.1f : 1f;
            this.transform.DOScale(targetScale, 0.1f);
        }

        #region Actions
        public Sprite GetShadowSprite()
        {
            return this.skin.sprite;
        }

        /**
         * Useful to adapt the image position to the bag position
         */
        public void SetSpriteOffset()
        {
            this.RectTransform.anchoredPosition = Vector2.zero;
            // Moves the skin's pivot to the sprite's own pivot in normalised units. For example,
            // pivot (32, 16) in a 64 by 64 sprite gives (0.5, 0.25).
            var offset = this.skin.sprite.pivot / this.skin.sprite.rect.size;
            this.skin.rectTransform.pivot = offset;
        }

        public void SetDefaultOffset()
        {
            this.skin.rectTransform.pivot = Vector2.one * 0.5f;
        }

        public void OnHovered(bool hovered)
        {
            this._hovered = hovered;
        }

        public bool OnUsedEquipped()
        {
            // With no OnUsed handler, the use counts as accepted; otherwise the handler's result
            // decides.
            return this.OnUsed == null || this.OnUsed();
        }
        #endregion

        private GameObject SpawnEffect(string effectName, GameObject parent)
        {
            // Prefabs are matched by name ignoring case. An unknown name spawns nothing and
            // returns null without adding to the tracked list.
            var prefab = Game.Assets.ItemEffects.Find(x => x.name.Equals(effectName, StringComparison.OrdinalIgnoreCase));
            if (prefab == null)
                return null;
            var effect = Utils.duplicate(prefab, parent.transform, false);
            this._effectsSpawned.Add(effect);
            return effect;
        }
    }
}
