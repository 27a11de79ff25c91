/*
 * Shows a word as constantly scrambling letters that jitter around their start point, until the
 * player's controlled object touches it and Reveal stops the effects. Every ShuffleSpeed seconds
 * one letter position is rewritten. Positions are visited in a shuffled order that is rebuilt once
 * all of them have been used. While Randomized is set the written letter is random; after Reveal
 * it is the word's real letter, so the real word settles in over one pass. Highlight and Fade are
 * follow-up tweens for other scripts to call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

namespace Melnelin {
    public class CryptWord : MonoBehaviour {

        public string Word = "WORD";
        public bool Randomized = true;
        public bool Jitter = true;
        /// <summary>
        /// At 60 fps a frame lasts about 0.017 s, so a letter changes about every other frame and
        /// never more than once per frame.
        /// </summary>
        float ShuffleSpeed = 0.02f;
        [SerializeField] float RevealScale = 1.5f;
        [SerializeField] float JitterStep = 2f;
        [SerializeField] float JitterMax = 5f;
        string _randomLetters = "abcdefghijklmnopqrstuvwxyz";
        [SerializeField] GameObject RevealParticles;

        TMP_Text _textComponent;
        float _shuffleTimer;
        /// <summary>
        /// Captured in Start; while Jitter is on, the position is rewritten from this point every
        /// step, so moves made by other code are overridden.
        /// </summary>
        Vector2 _origin;
        Vector2 _jitter;
        string _text;
        List<int> _shuffleOrder;

        BoxCollider2D _collider;
        bool _revealed;

        public bool Revealed { get { return _revealed; } }

        /// <summary>
        /// Measures the current rendered text, which is scrambled until the word settles.
        /// </summary>
        public float Width { get { return _textComponent.textBounds.size.x; } }

        void Awake() {
            _textComponent = GetComponent<TMP_Text>();
        }

        void Start() {
            _origin = transform.position;
            // Random tilt of up to 30 degrees either way; Highlight later rotates to Euler (0, 0,
            // 1), nearly upright.
            transform.eulerAngles = Vector3.forward * UnityEngine.Random.Range(-30f, 30f);

            _shuffleOrder = new List<int>();
            ResetShuffleOrder();

            _text = "";
            for (int i = 0; i < Word.Length; ++i) {
                _text += GetRandomLetter();
            }

            // The monospace tag gives every glyph the same width, so the text size does not change
            // as letters change.
            _textComponent.SetText("<mspace=0.9em>" + _text);
            ResetShuffleOrder();

            _collider = GetComponent<BoxCollider2D>();
        }

        public void SetSortingOrder(int order) {
            _textComponent.GetComponent<MeshRenderer>().sortingOrder = order;
        }

        private void Update() {
            _shuffleTimer+=Time.deltaTime;
            if (_shuffleTimer >= ShuffleSpeed) {
                _shuffleTimer = 0f;
                ShuffleLetter();
                // Keeps the trigger collider matched to the text bounds.
                _collider.size = _textComponent.textBounds.size;

                if (Jitter) {
                    // Random walk: each step adds up to JitterStep per axis, and the sum is
                    // clamped to JitterMax. With 2 and 5, a jitter of (4, 4) (length 5.66) becomes
                    // about (3.54, 3.54).
                    _jitter += new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * JitterStep;
                    _jitter = Vector2.ClampMagnitude(_jitter, JitterMax);
                    transform.position = _origin + _jitter;
                }
            }
        }

        private char GetRandomLetter() {
            return _randomLetters[UnityEngine.Random.Range(0, _randomLetters.Length)];
        }

        void ResetShuffleOrder() {
            _shuffleOrder.Clear();
            for (int i = 0; i < Word.Length; ++i) {
                _shuffleOrder.Add(i);
            }

            _shuffleOrder = Utils.Shuffle(_shuffleOrder);
        }

        void ShuffleLetter() {
            var index = _shuffleOrder[0];

            char[] charArray = _text.ToCharArray();
            var targetLetter = Word[index];
            if (Randomized) {
                targetLetter= GetRandomLetter();
            }
            charArray[index] = targetLetter;
            _text = new string(charArray);

            _textComponent.SetText("<mspace=0.9em>" + _text);
            _shuffleOrder.RemoveAt(0);
            // A 4-letter word finishes a pass in four steps, 0.08 s, and a fresh order is then
            // shuffled.
            if (_shuffleOrder.Count == 0) {
                ResetShuffleOrder();
            }
        }

        void OnTriggerEnter2D(Collider2D collider) {
            // Only the player's controlled object reveals the word; Reveal disables the collider,
            // so this fires once.
            if (Game.Player.Controlled == collider.gameObject) {
                Reveal();
            }
        }

        public void Reveal() {
            _collider.enabled = false;
            _revealed = true;
            // Update keeps shuffling after this, but it now writes the real letters. Jitter stops,
            // leaving the word at its last jittered offset.
            Randomized = false;
            Jitter = false;

            Game.Audio.PlaySound("ui/sfx/hahaha");

            // GetComponentsInChildren skips inactive objects, and RevealParticles is activated
            // only after this loop, so its systems are not stopped here.
            foreach (var particles in GetComponentsInChildren<ParticleSystem>()) {
                particles.Stop();
            }
            RevealParticles.SetActive(true);
            _textComponent.DOFade(0.2f, 0.5f);
        }

        public void Highlight() {
            transform.DOScale(Vector3.one * RevealScale, 0.5f).SetEase(Ease.OutBack);
            transform.DORotate(Vector3.forward, 0.5f);
            _textComponent.DOColor(Color.white, 0.5f);
        }

        public void Fade() {
            _textComponent.DOFade(0f, 3f);
        }
    }
}
