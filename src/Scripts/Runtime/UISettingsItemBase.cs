/*
 * Base component for focusable settings-panel rows: the virtual focus, submit and step hooks do
 * nothing here, and Setting or Input expose the concrete row.
 */
using System;
using UnityEngine;

namespace Melnelin
{
    public class UISettingsItemBase : MonoBehaviour
    {
        public UISettingsItem Setting { get; set; }
        public UIInputItem Input { get; set; }
        public Action OnHoverListener;
        public Transform FocusPoint;

        public virtual void SetFocusActive(bool active)
        {
        }

        public virtual void OnSubmitPressed()
        {
        }

        public virtual void OnStepClicked(int step)
        {
        }
    }
}
