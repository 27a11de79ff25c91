using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Point of interest on map, with a certain Guid of a data point (sprite icon / paragraph), or with a name/description string
    /// </summary>
    public class MapPoint : MonoBehaviour
    {
        /// <summary>
        /// Create a runtime MapPoint with a name and a single description paragraph
        /// </summary>
        public static MapPoint Create(MonoBehaviour component, string DisplayName, string description)
        {
            return Create(component, DisplayName, new List<string>() { description });
        }
        /// <summary>
        /// Create a runtime MapPoint with a name and a list of paragraphs
        /// </summary>
        public static MapPoint Create(MonoBehaviour component, string DisplayName, List<string> paragraphs)
        {
            return Create(component, new PointData()
            {
                Name = DisplayName,
                Paragraphs = paragraphs
            });
        }

        /// <summary>
        /// Create a runtime MapPoint from a guid entry, with a callback getter for dynamic-on-open paragraphs
        /// </summary>
        public static MapPoint CreateFromGuid(MonoBehaviour component, string guid, Func<List<string>> getExtraParagraphsCallback = null)
        {
            var icon = UIData.GetPointSprite(guid);
            // The guid must exist in the data points; a missing entry leaves dataPoint null, and
            // reading DisplayName then throws.
            var dataPoint = Game.Data.Data.Points.Find(x => x.guid == guid);
            var paragraphs = UIData.GetPointsParagraphs(UIData.GetDataPoints(guid, true));
            var data = new PointData()
            {
                Name = dataPoint.DisplayName,
                Sprite = icon,
                Paragraphs = paragraphs
            };
            return Create(component, data, getExtraParagraphsCallback);
        }

        /// <summary>
        /// Create a runtime MapPoint from point data, with a callback getter for dynamic-on-open paragraphs
        /// </summary>
        public static MapPoint Create(MonoBehaviour component, PointData data, Func<List<string>> getExtraParagraphsCallback = null)
        {
            // The component is added to the caller's GameObject; its Start later registers it with
            // the parent Location.
            var point = component.gameObject.AddComponent<MapPoint>();
            point.Data = data;
            point.GetExtraParagraphsCallback = getExtraParagraphsCallback;
            return point;
        }

        public class PointData
        {
            public string Name;
            public Sprite Sprite;
            /// <summary>
            /// Defaults to an empty list so points without paragraphs still hold a list.
            /// </summary>
            public List<string> Paragraphs = new List<string>();
        }

        public PointData Data { get; set; }
        public Func<List<string>> GetExtraParagraphsCallback;
        [SerializeField]
        private string _Name;
        [TextArea]
        [SerializeField]
        private string _Description;
        private Location _location;

        private void Start()
        {
            _location = GetComponentInParent<Location>();
            if(_location != null)
                _location.MapPoints.Add(this);
            // A name set in the inspector replaces any Data assigned before Start; runtime-created
            // points have no _Name, so their Data stays.
            if(!string.IsNullOrEmpty(_Name))
            {
                Data = new PointData()
                {
                    Name = _Name,
                    Paragraphs = new List<string>() { _Description }
                };
            }    
        }
        private void OnDestroy()
        {
            // Undoes the registration made in Start.
            if(_location != null && _location.MapPoints != null)
                _location.MapPoints.Remove(this);
        }
    }
}
