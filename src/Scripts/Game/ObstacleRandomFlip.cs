/*
 * Rotates the object about z by a multiple of 90 degrees from its starting rotation. The multiple
 * is taken at random from Angles, automatically on Start when Auto is set, or set with ForceFlip,
 * after which random flips are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Flip a direction randomly (by rotating object 90 angles)
    /// </summary>
    public class ObstacleRandomFlip : MonoBehaviour
    {
        public List<float> Angles;
        public bool Auto;
        private float _originRotation;
        private bool _forceFlipped;
        private void Awake()
        {
            // Captured once, so each flip is measured from the original rotation rather than
            // adding to the last flip.
            _originRotation = transform.localEulerAngles.z;
        }
        void Start()
        {
            if(Auto)
                Flip();
        }
        public void Flip()
        {
            if(_forceFlipped)
                return;
            var angle = Angles.randomItem();
            DoFlip(angle);
        }
        public void ForceFlip(int flipAngle)
        {
            _forceFlipped = true;
            DoFlip(flipAngle);
        }
        
        private void DoFlip(float angle)
        {
            var euler = transform.localEulerAngles;
            // The multiple is subtracted, so turns are clockwise. For example, an origin of 0 and
            // a multiple of 1 give z = -90.
            euler.z = _originRotation - (angle * 90f);
            transform.localEulerAngles = euler;
        }
    }
}
