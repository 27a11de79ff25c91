/*
 * Pins a UI element over WorldPosition every LateUpdate through the scene camera, optionally
 * scaling it inversely with the camera's zoom.
 */
using UnityEngine;

namespace Melnelin
{
    public class WorldFixtureUI : MonoBehaviour
    {
        public float MaintainScale;
        public Vector3 WorldPosition;

        private RectTransform _parentRectTransform;
        private RectTransform _rectTransform;

        private void Awake()
        {
            // The parent must be a RectTransform, because the anchored position is computed in its
            // local space.
            _parentRectTransform = (RectTransform)transform.parent;
            _rectTransform = (RectTransform)transform;
        }

        void LateUpdate()
        {
            _rectTransform.anchoredPosition = Utils.WorldToUIposition(WorldPosition, _parentRectTransform, Game.Camera.SceneCamera);

            if (MaintainScale > 0)
            {
                float ortho = Game.Camera.SceneCamera.orthographicSize / 20;
                float targetScale = 12 * 2;
                // At orthographic size 20, ortho is 1 and scale is 24 × MaintainScale; at size 40
                // it halves.
                float scale = 1/ortho * targetScale * MaintainScale;

                transform.localScale = Vector3.one * scale;
            }
        }
    }
}
