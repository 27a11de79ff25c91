/*
 * Holds shadow, midtone, highlight and output-limit values for a color grade as inspector fields,
 * and GetData and SetData copy them to and from a plain Data object. Since Color and Vector2 are
 * structs, a snapshot taken with GetData does not change when the component's fields change later.
 */
using UnityEngine;

namespace Melnelin
{
    public class ColorGradeConfig : MonoBehaviour
    {
        public Color _Shadows = new Color(1, 1, 1, 0.5f);
        public Color _Midtones = new Color(1, 1, 1, 0.5f);
        public Color _Hilights = new Color(1, 1, 1, 0.5f);
        public Vector2 _OutputLimits = new Vector2(0, 1);

        public Data GetData()
        {
            Data data = new Data
            {
                _Shadows = _Shadows,
                _Midtones = _Midtones,
                _Hilights = _Hilights,
                _OutputLimits = _OutputLimits
            };
            return data;
        }

        public void SetData(Data data)
        {
            _Shadows = data._Shadows;
            _Midtones = data._Midtones;
            _Hilights = data._Hilights;
            _OutputLimits = data._OutputLimits;
        }

        public class Data
        {
            public Color _Shadows;
            public Color _Midtones;
            public Color _Hilights;
            public Vector2 _OutputLimits;
        }
    }
}
