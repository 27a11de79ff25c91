/*
 * Shows one data category as a name label plus one pooled point view per data point. SetContent
 * reuses pooled views by index, links each data point back to the view showing it, and passes the
 * point count to the pool's hideAll. ClearPoints passes 0 instead and empties the list. Points
 * exposes the views in use, in data order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using DG.Tweening;
using Melnelin;
using RTLTMPro;

namespace Melnelin
{
    public class DataCategoryView : MonoBehaviour
    {
        [SerializeField] private TMP_Text NameLabel;
        [SerializeField] private GameObject PointTemplate;

        private PoolGameObjects<DataPointView> _points;
        public List<DataPointView> _displayedPoints = new List<DataPointView>();

        public List<DataPointView> Points { get { return this._displayedPoints; } }

        private UIData.Category _data;

        public UIData.Category Data { get { return _data; } }

        void Awake()
        {
            // The pool is built from the template's DataPointView, so Awake must run before
            // SetContent or ClearPoints.
            this._points = new PoolGameObjects<DataPointView>(this.PointTemplate.GetComponent<DataPointView>());
        }

        public void SetContent(UIData.Category data)
        {
            this._displayedPoints.Clear();
            this._data = data;
            string name = data.DisplayName;
            // Without a display name, the label is looked up from "data_category_" plus the id.
            // For example, id "food" looks up "data_category_food".
            if (string.IsNullOrEmpty(name))
            {
                name = Game.Text.GetText("data_category_" + data.Id, TextStrings.Category.DataPoints);
            }
            this.NameLabel.SetText(name, true);

            for (int index = 0; index < data.Points.Count; index++)
            {
                var point = data.Points[index];
                var pointView = this._points.getItem(index);
                pointView.gameObject.SetActive(true);
                pointView.SetContent(point);
                // Each point keeps a reference to the view now showing it; the next SetContent
                // that includes the point overwrites it.
                point.View = pointView;
                this._displayedPoints.Add(pointView);
            }
            // Receives the number of views in use; ClearPoints passes 0 here instead.
            this._points.hideAll(data.Points.Count);
        }

        public void ClearPoints()
        {
            this._points.hideAll(0);
            this._displayedPoints.Clear();
        }
    }
}
