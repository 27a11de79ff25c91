/*
 * On Start, if FillArea is set and the room has a map, marks the area under this object's
 * Collider2D bounds with m_DrawMapTiles.
 */
using UnityEngine;

namespace Melnelin
{
    public class MapDrawer : MonoBehaviour
    {
        public RegionMap.TileKind m_DrawMapTiles;
        public bool FillArea;

        void Start()
        {
            if (FillArea && Game.CurrentRoom.Map != null)
            {
                Collider2D c = GetComponent<Collider2D>();
                Game.CurrentRoom.Map.DrawWorldArea(c.bounds.min, c.bounds.max, m_DrawMapTiles);
            }
        }
    }
}
