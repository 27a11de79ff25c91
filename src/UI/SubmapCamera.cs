/*
 * Renders a snapshot of a zone's collider area into a 256 by 256 render texture. It reuses the
 * texture while the same zone is requested again. It points the camera at the collider's centre
 * and fits its height in the view. It shapes the viewport to the collider's aspect ratio and
 * renders exactly one frame on demand.
 */
using UnityEngine;

namespace Melnelin
{
    public class SubmapCamera : MonoBehaviour
    {
        public Camera Camera;

        private int _RTwidth = 256;
        private int _RTheight = 256;

        private Zone _zone;
        private Collider2D _zoneCollider;
        private RenderTexture _renderTexture;
        public Texture GetTexture(Zone zone)
        {
            // When the zone changes, the old texture is released and destroyed before a new one is
            // made. Repeated calls for the same zone return the same, re-rendered texture object.
            if (_zone != zone)
            {
                if (_renderTexture != null)
                {
                    _renderTexture.Release();
                    Destroy(_renderTexture);
                }
                _zone = zone;
                _renderTexture = new RenderTexture(_RTwidth, _RTheight, 24, RenderTextureFormat.ARGB32);
                _renderTexture.filterMode = FilterMode.Point;
                Camera.targetTexture = _renderTexture;

                _zoneCollider = _zone.GetComponent<Collider2D>();
            }

            // The camera is moved 5 units toward negative z so the zone is in front of it.
            Vector3 pos = zone.transform.position + (Vector3)_zoneCollider.offset + (Vector3.back * 5);
            Camera.transform.position = pos;

            Rect r = Camera.rect;
            // With 20 by 10 bounds, the aspect is 2, so the viewport is full width and half
            // height. With 10 by 20 bounds, it is half width and full height.
            float aspect = _zoneCollider.bounds.size.x / _zoneCollider.bounds.size.y;
            if (aspect > 1f)
            {
                r.width = 1;
                r.height = 1f/aspect;
            }
            else
            {
                r.width = aspect;
                r.height = 1;
            }

            Camera.orthographicSize = _zoneCollider.bounds.size.y/2;
            Camera.rect = r;
            // The camera stays disabled between calls, so it renders only for this single Render
            // call.
            Camera.enabled = true;
            Camera.Render();
            Camera.enabled = false;

            return _renderTexture;
        }
    }
}
