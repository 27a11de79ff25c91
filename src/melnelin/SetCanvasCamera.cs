/*
 * Points the Canvas on this object at Game.Camera.UICamera once, at Start.
 */
using UnityEngine;

namespace Melnelin
{
    public class SetCanvasCamera : MonoBehaviour
    {
        Canvas m_Canvas;
        void Start()
        {
            m_Canvas = GetComponent<Canvas>();
            m_Canvas.worldCamera = Game.Camera.UICamera;
        }
    }
}
