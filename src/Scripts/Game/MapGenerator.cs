using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Handles random seed-based procjen and object flipping
    /// </summary>
    public class MapGenerator : MonoBehaviour
    {
        private int _key;
        void Start()
        {
            FlipObstacles();
        }

        private void FlipObstacles()
        {
            // One seed before the loop, so every flip below draws from a sequence tied to the
            // scene name, in GetComponentsInChildren order.
            Utils.setRandomSeed(gameObject.scene.name + "mapgen" + _key);

            // Get all children that are of type ObstacleRandomFlip
            var obstacleFlips = GetComponentsInChildren<ObstacleRandomFlip>();

            // Loop through each child and call the Flip method
            foreach (var obstacleFlip in obstacleFlips)
            {
                // Objects already set through ForceFlip ignore this call.
                obstacleFlip.Flip();
            }
        }

        void Update()
        {

        }
    }
}
