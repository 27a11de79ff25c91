using UnityEngine;

namespace Melnelin
{
    [RequireComponent(typeof(RoomTrigger))]
    public class Portal : Interactive
    {
        private RoomTrigger roomTrigger;

        private void Awake()
        {
            roomTrigger = GetComponent<RoomTrigger>();

            // force it to be manually activated, not automatically based on distance;
            roomTrigger.Manual = true;
        }

        /// <summary>
        /// Entering goes only through this interaction, since Awake sets the RoomTrigger to manual.
        /// </summary>
        public override void Interact()
        {
            roomTrigger.Enter();
        }
    }
}
