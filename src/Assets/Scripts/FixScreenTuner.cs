/*
 * Drives a shader on the screen image from the positions of the tuner knobs. Start copies the
 * material, derives each knob's offset and working state from the parent part's seed, and gives
 * each knob a distinct effect. Unless a knob's state was already loaded, it also sets the starting
 * positions, which are off the working one when SetBroken ran first. UpdateTuner maps each knob's
 * current state to one of its effect's state strings and writes those floats into the material
 * copy.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class FixScreenTuner : MonoBehaviour
    {
        [SerializeField]
        Image _screen;
        [SerializeField]
        List<FixBit> _knobs;
        [SerializeField]
        TunerEffectsSO _effectsData;

        List<TunerEffectsSO.TunerEffect> _effects;
        FixPart _part;
        bool _broken;
        /// <summary>
        /// The per-knob offsets are set in Start and read by UpdateTuner, which indexes them by
        /// knob.
        /// </summary>
        List<int> _knobStateOffsets = new List<int>();
        Material _material;

        public void SetBroken()
        {
            _broken = true;
        }

        void Start()
        {
            // The copy keeps SetFloat changes off the shared material; OnDestroy destroys it.
            _screen.material = _material = new Material(_screen.material);

            TextType.CharacterAudio charAudio;
            Sprite sprite = Game.IconData.GetSimpleSprite(Game.UI.Fix.Fixable.GetNick(), out charAudio, new List<string>() { "fixable" });
            _screen.sprite = sprite;
            _screen.GetComponent<GuiSelectable>().onClicked = (g) =>
            {
                Game.Trigger("hint_tuner_screen");
            };

            List<int> defaultsKnobsIndices = new List<int>();

            // select a random combination of effects
            _part = GetComponentInParent<FixPart>();
            int step = _part.randomSeed;
            int effectsCount = 3;
            for (int i = 0; i < _knobs.Count; i++)
            {
                // With seed 7, knob offsets are 0, 1 and 2 and the working states are 0, 2 and 1.
                // In UpdateTuner the working state then gives (3-offset+offset)%3 = 0, so it
                // always maps to effect.states[0].
                int offset = (_part.randomSeed * i) % effectsCount;
                _knobStateOffsets.Add(offset);
                int gameDefaultIndex = (effectsCount - offset) % effectsCount;
                _knobs[i].m_States[gameDefaultIndex].working = true; // set one state as working

                // compute default knobs position for all broken combinations, compute default knobs position for a no broken combination
                if (_broken)
                {
                    // Takes successive low bits of the seed and adds 1 or 2, so a broken knob
                    // never starts at its working state; seed 7 gives +2 for three knobs.
                    int index = (step % 2) + 1; // [1, 2]
                    step /= 2;
                    int newIndex = (gameDefaultIndex + index) % effectsCount;
                    defaultsKnobsIndices.Add(newIndex);
                }
                else
                {
                    defaultsKnobsIndices.Add(gameDefaultIndex);
                }
            }

            // select 3 random effects
            List<TunerEffectsSO.TunerEffect> effects = _effectsData.Effects;
            List<int> effectsLeft = new List<int>();
            for (int i = 0; i < effects.Count; i++)
            {
                effectsLeft.Add(i);
            }

            _effects = new List<TunerEffectsSO.TunerEffect>();
            step = _part.randomSeed;
            for (int i = 0; i < _knobs.Count; i++)
            {
                step *= 2;
                // The step doubles for each knob and the chosen index is removed, so the effects
                // are distinct: seed 7 with 5 effects picks indices 4, then 0 of the remaining 4,
                // then 2 of the remaining 3.
                int idx = step % effectsLeft.Count;
                TunerEffectsSO.TunerEffect effect = effects[effectsLeft[idx]];
                _effects.Add(effect);
                effectsLeft.RemoveAt(idx);
                

                // if fixPart is not created via FixBitEffect 
                if (!_knobs[i].PreviousStateLoaded){
                    // Knobs whose state was already restored keep it; the others start at the
                    // computed default.
                    int randomStateIndex = defaultsKnobsIndices[i];
                    _knobs[i].setState(_knobs[i].m_States[randomStateIndex].name, false);
                }
            }

            UpdateTuner();
        }

        void OnDestroy()
        {
            Destroy(_material);
        }

        public void UpdateTuner()
        {
            for (int i = 0; i < _knobs.Count; i++)
            {
                int s = _knobs[i].currentStateIndex;
                TunerEffectsSO.TunerEffect effect = _effects[i];
                int offset = _knobStateOffsets[i];
                // The 3 here matches effectsCount in Start, so each knob and each effect is read
                // with three states.
                int idx = (s + offset) % 3;
                string state = effect.states[idx];
                ApplyEffectState(state);
            }
        }

        /// <summary>
        /// Parses "param=value;param=value" with the invariant culture, so "0.5" reads the same in
        /// every locale.
        /// </summary>
        private void ApplyEffectState(string state)
        {
            string[] states = state.Split(';');
            foreach (string s in states)
            {
                string[] pair = s.Split('=');
                string paramName = pair[0];
                float value = float.Parse(pair[1], CultureInfo.InvariantCulture);
                _screen.material.SetFloat(paramName, value);
            }
        }
    }
}
