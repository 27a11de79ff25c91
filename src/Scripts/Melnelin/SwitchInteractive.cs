/*
 * Links a Switch to the Interactive it enables instead of toggling children.
 */
using UnityEngine;

namespace Melnelin
{
    [RequireComponent(typeof(Switch))]
    public class SwitchInteractive : MonoBehaviour
    {
        public Interactive interactive;
    }
}
