/*
 * Makes a food container clickable and tracks how many portions (m_Steps) remain. Start registers
 * the caption and click callbacks, keeps the original step count and builds a list of visible
 * pieces. Pooled copies of m_ContentPiece come first, then the preplaced m_ContentPieces.
 * onClicked hands out m_ProvideItemTemplate, takes it back, or swaps an accepted dragged item for
 * a provided one. consume and ReturnFoodItem move m_Steps by one, hide or show the matching piece
 * and refresh the shrinking content image.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using System;

namespace Melnelin
{
    public class FoodContainer : MonoBehaviour
    {
        [Tooltip("Steps counted to hunger meter")]
        public bool Mandatory = true;
        public int m_Steps;
        public Image m_ShrinkableContent;
        public Sprite[] m_ContentStages;
        public FoodItem m_ProvideItemTemplate;
        public RectTransform m_ContentPiece;
        public RectTransform[] m_ContentPieces;
        public bool m_AllowReturn;
        public bool m_ContentAlignedRotation;
        public string m_AcceptItem;
        [EventRef]
        public string m_AudioPickup;
        [EventRef]
        public string m_AudioUse;
        /// <summary>
        /// Extra accepted items tried in order when m_AcceptItem does not match; the first match
        /// also fires its trigger.
        /// </summary>
        public List<FoodContainer.Action> m_AcceptItems;
        public FoodContainer CopyStepsFrom;

        [Serializable]
        public class Action
        {
            public FoodItem m_ProvideItemTemplate;
            public string m_AcceptItem;
            public string m_AudioUse;
            public string trigger;
        }

        /// <summary>
        /// The step count at Start; UpdateContent uses it as the full amount for stages and
        /// scaling.
        /// </summary>
        int m_OriginalSteps;
        FoodItem m_FoodItem;
        PoolGameObjects<RectTransform> m_Items;
        List<RectTransform> _foodItems = new List<RectTransform>();

        UIFood panelFood { get { return Game.UI.Food; } }

        void Start()
        {
            GuiSelectable gs = gameObject.AddComponent<GuiSelectable>();
            gs.getCaption = getCaption;
            gs.onClicked = onClicked;

            m_OriginalSteps = m_Steps;
            m_FoodItem = this.GetComponent<FoodItem>();

            // Creates one pooled piece per original step, so piece i stands for portion i.
            if (m_ContentPiece != null)
            {
                m_Items = new PoolGameObjects<RectTransform>(m_ContentPiece);
                RectTransform piece;
                float radian;
                float radius;
                float distance = 50f;
                CircleCollider2D circleCollider = GetComponent<CircleCollider2D>();
                // Pieces are scattered within the CircleCollider2D radius, or within 50 units
                // without one.
                if (circleCollider != null) distance = circleCollider.radius;
                for (int i = 0; i < m_OriginalSteps; i++)
                {
                    radian = UnityEngine.Random.value * Mathf.PI * 2;
                    // Raising the random value to the power 0.6 increases it (0.25 becomes about
                    // 0.44), so pieces lean away from the centre compared with a linear radius.
                    radius = Mathf.Pow(UnityEngine.Random.value, 0.6f) * distance;

                    piece = m_Items.getItem(i);
                    piece.gameObject.SetActive(true);

                    // Containers that take items back, or hold one step, keep their pieces at the
                    // template position and rotation.
                    if (!m_AllowReturn && m_OriginalSteps > 1)
                    {
                        piece.anchoredPosition += new Vector2(Mathf.Sin(radian) * radius, Mathf.Cos(radian) * radius);
                        float rotation;
                        if (m_ContentAlignedRotation)
                        {
                            // Aligned rotation picks one of 0, 90, 180 or 270 degrees; otherwise
                            // any angle.
                            rotation = (float)UnityEngine.Random.Range(0, 4) * 90;
                        }
                        else
                        {
                            rotation = UnityEngine.Random.value * 360;
                        }
                        piece.localRotation = Quaternion.Euler(0, 0, rotation);
                    }
                    _foodItems.Add(piece);
                }
            }

            // Preplaced pieces follow the pooled ones, so they are hidden last when portions are
            // consumed.
            if (m_ContentPieces != null)
            {
                _foodItems.AddRange(m_ContentPieces);
            }

            // Takes the other container's current m_Steps at Start while keeping its own
            // m_OriginalSteps, so the content image reflects the copied amount.
            if (CopyStepsFrom != null)
            {
                m_Steps = CopyStepsFrom.m_Steps;
                UpdateContent();
            }
        }

        /// <summary>
        /// Returns the drop caption while dragging this container's provided item and returns are
        /// allowed. Otherwise the name caption shows only while steps remain and nothing is being
        /// dragged, or food from another container is being dragged, or an item is held, since
        /// &amp;&amp; binds tighter than ||.
        /// </summary>
        private string getCaption()
        {
            // fix return button
            if (panelFood.isDraggingFood && m_ProvideItemTemplate != null && panelFood.dragged.name == m_ProvideItemTemplate.name && m_AllowReturn)
            {
                return T.Obj("obj_food_drop");
            }
            // Only return nick text while some steps are available.
            if (m_Steps > 0)
            {
                // Normally return nick text.
                if (!panelFood.isDraggingFoodOrItem || (panelFood.isDraggingFood && panelFood.dragged.m_Container != this || Game.UI.Food.HoldingItem != null))
                {
                    // Falls back to the GameObject name when no "obj_food_" entry exists for it.
                    TextStrings.Entry entry = T.ObjE("obj_food_" + name);
                    if (entry != null)
                        return entry.Get();
                    return name;
                }
            }

            // Empty container.
            return string.Empty;
        }

        /// <summary>
        /// Does nothing while interaction is disabled in the food panel.
        /// </summary>
        void onClicked(GuiSelectable selectable)
        {
            if (!panelFood.interactionEnabled) return;

            Debug.Log("TAP " + name);

            if (m_ProvideItemTemplate != null)
            {
                if (string.IsNullOrEmpty(m_AcceptItem))
                {
                    if (!panelFood.isDraggingFoodOrItem)
                    {
                        // Not dragging anything.
                        // (1) If we hav enough steps add provide item to the mouse, ow. return.
                        if (consume())
                        {
                            Game.Audio.PlaySound(m_AudioPickup);
                            panelFood.startDrag(m_ProvideItemTemplate, true);
                        }
                    }
                    else
                    {
                        // Dragging something.
                        // (2) If we drag the _same_ provide item to put it back.
                        if (panelFood.isDraggingFood && panelFood.dragged.name == m_ProvideItemTemplate.name)
                        {
                            ReturnFoodItem();
                        }
                    }
                }
                else
                {
                    // (3) If we drop a specific item in this provider, i.e. a non-food item (eg. bowl) then we return a food item.
                    string itemToDrop = string.Empty;
                    // The dragged object's name wins over a held item's id; with neither, the name
                    // is empty and only an empty accept name could match it.
                    if (panelFood.dragged != null)
                    {
                        itemToDrop = panelFood.dragged.name;
                    }
                    else if (Game.UI.Food.HoldingItem != null)
                    {
                        //The only item that gets placed is custard and it is stored in HoldingItem
                        itemToDrop = Game.UI.Food.HoldingItem.id;
                    }
                    // A match on m_AcceptItem stops here, so m_AcceptItems is only tried when the
                    // main accepted name differs.
                    if (!tryAccept(m_AcceptItem, itemToDrop, m_ProvideItemTemplate, m_AudioUse))
                    {
                        if (m_AcceptItems != null)
                        {
                            for (int i = 0; i < m_AcceptItems.Count; i++)
                            {
                                Action action = m_AcceptItems[i];
                                if (tryAccept(action.m_AcceptItem, itemToDrop, action.m_ProvideItemTemplate, action.m_AudioUse))
                                {
                                    Game.Trigger(action.trigger);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // (4) Else, pick itself.
            else if (!panelFood.isDraggingFoodOrItem)
            {
                panelFood.startDrag(m_FoodItem, false);
            }
        }

        /// <summary>
        /// Shows the piece at the current m_Steps index before incrementing, which undoes the last
        /// consume.
        /// </summary>
        public void ReturnFoodItem()
        {
            panelFood.stopDrag(true);
            Game.Audio.PlaySound(m_AudioUse);
            if (m_Steps < _foodItems.Count)
            {
                _foodItems[m_Steps].gameObject.SetActive(true);
            }
            m_Steps++;
            UpdateContent();
        }

        /// <summary>
        /// Returns true whenever the names match, even when nothing is consumed because no food is
        /// dragged or no steps remain.
        /// </summary>
        bool tryAccept(string acceptItem, string draggedName, FoodItem provideItemTemplate, string audioUse)
        {
            if (acceptItem != draggedName) return false;

            if (panelFood.isDraggingFood && consume())
            {
                // If we consumed the food item
                Debug.Log("DESTROY " + panelFood.dragged);
                // The dragged object is destroyed and the provided item is dragged in its place.
                Destroy(panelFood.dragged.gameObject);
                Game.Audio.PlaySound(audioUse);
                panelFood.startDrag(provideItemTemplate, true);
            }
            return true;

        }

        /// <summary>
        /// Needs steps left and a non-zero original count; returns false without changes otherwise.
        /// </summary>
        public bool consume()
        {
            if (m_Steps > 0 && m_OriginalSteps > 0)
            {
                m_Steps--;
                Debug.Log(name + " STEPS " + m_Steps);
                // Hides the piece at the new index, so with 3 pieces, going from 3 steps to 2
                // hides piece 2 and pieces disappear from last to first.
                if (m_Steps < _foodItems.Count)
                {
                    _foodItems[m_Steps].gameObject.SetActive(false);
                }
                UpdateContent();
                return true;
            }
            return false;
        }

        void UpdateContent()
        {
            if (m_ShrinkableContent != null)
            {
                if (m_Steps > 0)
                {
                    if (m_ContentStages != null && m_ContentStages.Length > 0)
                    {
                        // Stage 0 shows the full container: with 4 original steps and 3 left,
                        // stage 1 is shown.
                        m_ShrinkableContent.sprite = m_ContentStages[m_OriginalSteps - m_Steps];
                    }
                    else
                    {
                        m_ShrinkableContent.gameObject.SetActive(true);
                        // Scale and alpha follow the square root of the fraction left: 1 of 4
                        // steps gives 0.5.
                        float scale = Mathf.Pow((float)m_Steps / (float)m_OriginalSteps, 0.5F);
                        m_ShrinkableContent.rectTransform.localScale = new Vector3(scale, scale, 1);
                        Color color = m_ShrinkableContent.color;
                        color.a = scale;
                        m_ShrinkableContent.color = color;
                    }
                }
                else
                {
                    m_ShrinkableContent.gameObject.SetActive(false);
                }
            }
        }
    }

}
