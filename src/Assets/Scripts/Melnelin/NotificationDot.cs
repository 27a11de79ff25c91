/*
 * Shows the dot each frame when ForceActive is set or IsActiveCallback returns true, and hides it
 * otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    /// <summary>
    /// Shows red notification dot based on the callback set by the user.
    /// </summary>
    public class NotificationDot : MonoBehaviour
    {
        public bool ForceActive;
        [SerializeField] private Transform Dot;

        /// <summary>
        /// Polled every frame in Update; a null callback counts as false.
        /// </summary>
        public Func<bool> IsActiveCallback = null;

        private bool _active = false;
        public bool Active => _active;

        void Awake()
        {
            SetDot(false);
        }

        private void Update()
        {
            bool wantActive = false;

            if (IsActiveCallback != null)
            {
                if (IsActiveCallback())
                {
                    wantActive = true;
                }
            }

            if (ForceActive)
            {
                wantActive = true;
            }


            // SetDot only runs when the wanted state differs, so SetActive isn't called every
            // frame.
            if (wantActive != _active)
            {
                SetDot(wantActive);
            }
        }

        /// <summary>
        /// A direct call only holds until the next Update, which reapplies the callback and
        /// ForceActive.
        /// </summary>
        public void SetDot(bool active)
        {
            Dot.gameObject.SetActive(active);

            _active = active;
        }
    }
}
