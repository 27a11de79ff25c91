/*
 * Shows an edge label and a row of control hints, both rebuilt from requests made during the
 * frame. Callers use SetEdgeLabel and AddControlHint, then LateUpdate applies the requests and
 * clears them, so each must be repeated every frame. The edge label replays its animation only
 * when its type changes. The hint labels are rewritten only when a running hash of the hints, or
 * the gamepad/mouse state, changes.
 */
using UnityEngine;

namespace Melnelin
{
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using Rewired;
    using Rewired.UI;
    using Rewired.Data;
    using Rewired.Utils;

    public class UICaptions : MonoBehaviour
    {
        public Animation          EdgeLabel;
        public TMPro.TextMeshProUGUI         EdgeLabelText;
        public TMPro.TMP_Text     ControlsPromptTemplate;
        /// <summary>
        /// Room for the hints added within one frame: 30.
        /// </summary>
        private readonly string[] _controlHints          = new string[30];

        private EdgeLabelType _edgeLabelType;
        /// <summary>
        /// The type whose animation last played, compared so the animation restarts only when the
        /// type changes; it is not reset while the label is hidden.
        /// </summary>
        private EdgeLabelType _edgeLabelTypeCurrent;
        private string        _edgeLabel;

        private PoolGameObjects<TMPro.TMP_Text> controlHintLabels;
        private int _controlHintsCount;
        /// <summary>
        /// _controlHintsHash builds up during the frame; _lastControlHintsHash is the value last
        /// shown.
        /// </summary>
        private int _controlHintsHash;
        private int _lastControlHintsHash;

        private bool _wasUsingGamepad;

        private void Awake()
        {
            controlHintLabels = new PoolGameObjects<TMPro.TMP_Text>(ControlsPromptTemplate);
        }

        private void Start()
        {
            _wasUsingGamepad = GameInput.IsUsingGamepad;
        }

        private void LateUpdate()
        {
            UpdateEdgeLabel();
            // Clearing the request right after showing it hides the label next frame unless
            // SetEdgeLabel is called again.
            SetEdgeLabel(null, EdgeLabelType.None);

            UpdateControlHints();
        }
        

        public void SetEdgeLabel(string text, EdgeLabelType type)
        {
            _edgeLabel     = text;
            _edgeLabelType = type;
        }

        private void UpdateEdgeLabel()
        {
            bool visible = _edgeLabelType != EdgeLabelType.None;
            if (visible != EdgeLabel.gameObject.activeSelf)
            {
                EdgeLabel.gameObject.SetActive(visible);
            }

            if (visible)
            {
                EdgeLabelText.SetText(_edgeLabel);

                if (_edgeLabelTypeCurrent != _edgeLabelType)
                {
                    string animName              = "inventoryZonePrompt";
                    if (_edgeLabelType == EdgeLabelType.None)
                        animName = "";
                    if (_edgeLabelType == EdgeLabelType.Caption)
                        animName = "inventoryZonePrompt";
                    if (_edgeLabelType == EdgeLabelType.Insert)
                        animName = "inventoryZoneSelected";
                    if (_edgeLabelType == EdgeLabelType.Invalid)
                        animName = "inventoryZoneInvalid";
                    _edgeLabelTypeCurrent = _edgeLabelType;
                    EdgeLabel.Play(animName);
                }
            }
        }


        public void AddControlHint(string hint)
        {
            _controlHints[_controlHintsCount] =  hint;
            _controlHintsCount++;
            // Each hint's hash is offset by 50 on a gamepad and weighted by its 1-based position,
            // so A then B sums to 1*h(A)+2*h(B), and reordering usually changes the total.
            int hash =  (Utils.CalculateHashInvariant(hint) + (GameInput.IsUsingGamepad ? 50 : 0));
            _controlHintsHash += _controlHintsCount * hash;
        }

        private void UpdateControlHints()
        {
            bool usingGamepad = GameInput.IsUsingGamepad;
            // A device switch forces a rewrite regardless of the hash.
            bool forceUpdate = usingGamepad != _wasUsingGamepad;
            _wasUsingGamepad = usingGamepad;
            
            if (_lastControlHintsHash != _controlHintsHash || forceUpdate)
            {
                _lastControlHintsHash = _controlHintsHash;
                for (int i = 0; i < _controlHintsCount; i++)
                {
                    // Pool item i shows hint i; hideAll then receives the number of labels in use.
                    var label = controlHintLabels.getItem(i);
                    label.text         = UITooltips.ParseInputs(_controlHints[i], UITooltips.InputColor);

                    if (!label.gameObject.activeSelf)
                    {
                        label.gameObject.SetActive(true);
                    }
                }
                
                controlHintLabels.hideAll(_controlHintsCount);
            }

            // Reset every frame, whether or not the labels were rewritten.
            _controlHintsCount = 0;
            _controlHintsHash  = 0;
        }
    }
}
