/*
 * Spins a ring of sprite images around a circle on the title screen. Start takes ItemCount images
 * from a pool, spaces them evenly around the ring and gives each a random spin factor. Update
 * advances one shared clock and repositions every item. Each position is mapped from the orbit's
 * space through the UI camera into the container's local coordinates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class TitleItemOrbit : MonoBehaviour
    {
        [SerializeField]
        private RectTransform CircleOrbit;
        [SerializeField]
        private RectTransform ItemContainer;
        [SerializeField]
        private Image ItemTemplate;
        [SerializeField]
        private int ItemCount = 10;
        [SerializeField]
        private float OrbitSpeed = 10f;
        [SerializeField]
        private float RotateSpeed = 1f;
        [SerializeField]
        private System.Collections.Generic.List<Sprite> ItemSprites;

        private PoolGameObjects<Image> _items;
        private System.Collections.Generic.List<float> _itemPositions;
        private System.Collections.Generic.List<float> _itemRotation;

        private float _offsetTime;

        void Start()
        {
            _items = new PoolGameObjects<Image>(ItemTemplate);
            _itemPositions = new System.Collections.Generic.List<float>();
            _itemRotation = new System.Collections.Generic.List<float>();

            // The items start at even fractions of a turn. With 10 items, these are 0, 0.1, 0.2
            // and so on up to 0.9.
            float interval = 1f / ItemCount;
            for (int i = 0; i < ItemCount; i++)
            {
                _itemPositions.Add(i * interval);
                // The per-item spin multiplier is between 0.4 and 1.4, so the items turn at
                // different rates.
                _itemRotation.Add(UnityEngine.Random.Range(0.4f, 1.4f));

                Image image = _items.getItem(i);
                image.gameObject.SetActive(true);
                // The sprites repeat in order when there are fewer sprites than items. With 3
                // sprites, item 4 gets sprite 1.
                image.sprite = ItemSprites[i % ItemSprites.Count];
            }

            UpdateItemPositions();
        }

        void Update()
        {
            _offsetTime += Time.deltaTime;
            UpdateItemPositions();
        }

        private void UpdateItemPositions()
        {
            for (int i = 0; i < ItemCount; i++)
            {
                // The position is measured in turns, so each unit of OrbitSpeed adds one full
                // revolution per second.
                Vector2 pos = GetItemPosition(_itemPositions[i] + _offsetTime * OrbitSpeed);

                RectTransform rt = _items.getItem(i).rectTransform;
                rt.anchoredPosition = pos;

                // The angle is set absolutely from elapsed time rather than added each frame, so
                // frame times do not build up into rotation errors.
                rt.eulerAngles = Vector3.forward * (_offsetTime * _itemRotation[i] * RotateSpeed);
            }
        }

        private Vector2 GetItemPosition(float ratioPosition)
        {
            // A ratio of 0.25 gives a quarter turn, which puts the item 125 units along the
            // orbit's local y axis.
            float r = ratioPosition * (2 * Mathf.PI);
            float radius = 125;

            Vector2 position = new Vector2(Mathf.Cos(r) * radius, Mathf.Sin(r) * radius);

            Vector3 worldPos = CircleOrbit.transform.TransformPoint(position);
            Vector3 screenPos = Game.Camera.UICamera.WorldToScreenPoint(worldPos);
            
            // Converting through screen space lets the orbit rect and the item container lie in
            // different transforms.
            return Utils.screenToLocalUI(ItemContainer, screenPos);
        }
    }
}
