/*
 * Forwards Unity's 2D collision-enter and trigger-enter messages to callbacks that other scripts
 * can assign, so they can react to hits on this object; a message is dropped when no callback is
 * set.
 */
using UnityEngine;
using System;

namespace Melnelin{
	public class PhysicsListener : MonoBehaviour {

		public delegate void onCollisionDelegate(Collision2D collision);
        public onCollisionDelegate OnCollisionEnter { get; set; }
        public Action<Collider2D> OnTriggerEnter { get; set; }

        void OnCollisionEnter2D(Collision2D collision) {
            if (OnCollisionEnter != null) {
                OnCollisionEnter(collision);
            }
        }
        void OnTriggerEnter2D(Collider2D collider) {
            if (OnTriggerEnter != null) {
                OnTriggerEnter(collider);
            }
        }
	}
}
