/*
 * Builds an animated backdrop of drifting text fragments and spinning sprites around this object,
 * and places incoming messages on a ring around it. Start gathers line texts from data points, the
 * state log and tasks, and sprite choices from items and face icons. It then seeds 30 lines and
 * fires a stored trigger token if one is set. Update spawns sprites and lines on two separate
 * timers, and each spawned object destroys itself when its main tween completes. ShowMessage
 * advances a running azimuth so successive messages land at different angles, and sends hint
 * particles from the player toward the new message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using TMPro;
using FMODUnity;

namespace Melnelin {
    public class CryptScene : MonoBehaviour {

        /// <summary>
        /// Radius of the ring on which ShowMessage places messages; OnDrawGizmos draws it in the
        /// editor.
        /// </summary>
        [SerializeField] private float MessageCenterDistance = 45;
        [SerializeField] private CryptMessage _messageTemplate;
        [SerializeField] private ParticleSystem _hintParticles;

        [SerializeField] private GameObject _spriteTemplate;
        [SerializeField] private TMP_Text _randomLineTemplate;
        private float _spriteLife = 4f;
        /// <summary>
        /// The spawn rates are intervals in seconds between spawns, not counts per second: one
        /// sprite every 0.5 s and one line every 0.3 s.
        /// </summary>
        private float _randomSpriteSpawnRate = 0.5f;
        private float _randomLineSpawnRate = 0.3f;
        private float _randomLineLife = 8f;
        List<GameObject> _sprites = new List<GameObject>();
        List<string> _lineContents = new List<string>();

        /// <summary>
        /// Pairs a sprite with the peak scale it tweens to: item sprites use 5, face sprites use 2.
        /// </summary>
        class SpriteData {
            public Sprite Sprite;
            public float Scale;
        }
        List<SpriteData> _randomSprites = new List<SpriteData>();
        List<GameObject> _randomLines = new List<GameObject>();


        CryptMessage _message;
        /// <summary>
        /// Running angle in degrees; reset in Start and only increased by ShowMessage.
        /// </summary>
        float _currentAzimuth = 0;
        float _spawnTimer;
        float _spawnLineTimer;

        private void Start() {
            var lines = new List<string>();
            // Keeps only points with non-empty content, strips asterisks and caps the text at 20
            // characters, so a 35-character text keeps its first 20.
            var dataLines = Game.Data.Data.Points.FindAll(x => !string.IsNullOrEmpty(x.GetContent()));
            lines.AddRange(dataLines.ConvertAll(x => {
                var content = x.GetContent().Replace("*", "");
                return content.Substring(0, Mathf.Min(20, content.Length)); }));
            lines.AddRange(Game.State.log.ConvertAll(x => x.Text.Replace("*", "")));
            // Keeps only the text before the first '|'; a task without '|' is kept whole.
            lines.AddRange(Game.State.tasks.ConvertAll(x => x.Split('|')[0]));
            // Has to run before the seeding loop below, because SpawnRandomLine picks its text
            // from _lineContents.
            SetRandomLineContents(lines);

            _currentAzimuth = 0f;
            // Replaces the list: item sprites come first, then every face sprite is appended.
            _randomSprites = Game.Data.Data.Items.FindAll(x => x.FirstSprite != null).ConvertAll(x => new SpriteData { Sprite = x.FirstSprite, Scale = 5 });
            foreach (var faces in Game.IconData.Faces) {
                _randomSprites.AddRange(faces.Sprites.ConvertAll(x => new SpriteData { Sprite = x, Scale = 2 }));
            }

            int count = 30;
            for(int i = 0; i < count; i ++) {
                SpawnRandomLine();
            }

            // The trigger only fires when the token holds a non-empty value.
            var trigger = Game.State.GetToken("AlienTalkTrigger");
            if (!string.IsNullOrEmpty(trigger))
                Game.Trigger(trigger);
        }

        private void Update() {
            _spawnTimer += Time.deltaTime;
            // The timer is reset to zero rather than reduced by the interval, so overshoot is
            // lost. With 0.2 s frames and the 0.3 s line interval, the timer reads 0.2 and then
            // 0.4, so a line spawns only every 0.4 s.
            if (_spawnTimer > _randomSpriteSpawnRate) {
                _spawnTimer = 0f;
                SpawnRandomSprite();
            }
            _spawnLineTimer += Time.deltaTime;
            if (_spawnLineTimer > _randomLineSpawnRate) {
                _spawnLineTimer = 0f;
                SpawnRandomLine();
            }
        }

        /// <summary>
        /// The template's sprite sits on a child offset along local X, so rotating the parent
        /// swings it around the centre like a spoke.
        /// </summary>
        void SpawnRandomSprite() {
            var spriteGameObject = Utils.duplicate(_spriteTemplate.gameObject, transform, true);
            var sprite = spriteGameObject.GetComponentInChildren<SpriteRenderer>();

            var data = Utils.randomItem(_randomSprites);
            sprite.sprite = data.Sprite;
            float scaleChance = UnityEngine.Random.Range(0.7f, 1.3f);
            // Scales the child's radial offset by 0.7 to 1.3 and keeps only its X component.
            sprite.transform.localPosition = Vector3.right * sprite.transform.localPosition.x * scaleChance;
            float startRotation = UnityEngine.Random.Range(0f, 360f);
            spriteGameObject.transform.eulerAngles = Vector3.forward * startRotation;

            // The integer overload of Random.Range is used here, so the relative turn is between
            // -360 and 359 degrees. This tween spans the whole life, and its completion removes
            // and destroys the object.
            spriteGameObject.transform.DOLocalRotate(Vector3.forward * UnityEngine.Random.Range(-360, 360), _spriteLife, RotateMode.Fast).SetRelative(true).SetEase(Ease.Linear).OnComplete(
                () => {
                _sprites.Remove(spriteGameObject);
                spriteGameObject.SetActive(false);
                GameObject.Destroy(spriteGameObject);
            });
            // Fades 0 to 0.6 over a quarter of the life, then yoyos back to 0. The sprite is
            // therefore visible for half of its 4 s life. The scale tween below follows the same
            // pattern, 0.1 to data.Scale and back.
            sprite.DOFade(0.6f, _spriteLife / 4).From(0f).SetLoops(2, LoopType.Yoyo);
            sprite.transform.DOScale(data.Scale, _spriteLife / 4).From(0.1f).SetLoops(2, LoopType.Yoyo);
            sprite.transform.DOLocalRotate(Vector3.forward * UnityEngine.Random.Range(-360, 360), _spriteLife / 4, RotateMode.Fast).SetRelative(true);

            _sprites.Add(spriteGameObject);
        }

        void SpawnRandomLine() {
            var lineData = Utils.randomItem(_lineContents);

            var line = Utils.duplicate(_randomLineTemplate.gameObject, transform, true);
            // Places the line at a radius of 12 to 18 and an integer angle of 0 to 359, measured
            // in world space from the world origin.
            var distance = UnityEngine.Random.Range(12f, 18f);
            int resetAngle = UnityEngine.Random.Range(0, 360);
            var angle = Quaternion.Euler(0, 0, resetAngle);
            var newPos = (angle * Vector2.up) * distance;
            line.transform.position = newPos;

            var text = line.GetComponent<TMP_Text>();
            text.SetText(lineData, true);

            // Angles below 180 rotate up toward negative X, onto the left half. The line drifts
            // toward an absolute local X of -10 to -30 there, and +10 to +30 on the right. The
            // target is a position, not an offset, so a line can move inward or outward.
            float dir = resetAngle < 180 ? -1f : 1f;
            line.transform.DOLocalMoveX(UnityEngine.Random.Range(10f, 30f) * dir, _randomLineLife)
                .OnComplete(
                    () => {
                        _randomLines.Remove(line);
                        line.gameObject.SetActive(false);
                        GameObject.Destroy(line.gameObject);
                    })
                .SetEase(Ease.Linear);
            // Fades to 0.3 and back over half of the 8 s life.
            text.DOFade(0.3f, _randomLineLife / 4).From(0f).SetLoops(2, LoopType.Yoyo);
            _randomLines.Add(line);
        }

        void OnDrawGizmos() {
            // draw a sphere with radius MessageCenterDistance
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, MessageCenterDistance);

            // draw spheres offset by half diagonal of rect 35x35
            float rectSize = 35;
            // Half the diagonal of a 35 by 35 square is about 24.75, so with the default radius of
            // 45 the rings fall at about 20.25 and 69.75.
            float radius = Mathf.Sqrt(2* Mathf.Pow(rectSize / 2f, 2));
            Gizmos.color = new Color(1, 0.5f, 0, 1);
            Gizmos.DrawWireSphere(transform.position, MessageCenterDistance + radius);
            Gizmos.DrawWireSphere(transform.position, MessageCenterDistance - radius );
        }

        public void SetRandomLineContents(List<string> lines) {
            // Copies the list, so the caller's list is not shuffled.
            _lineContents = new List<string>(lines);
            _lineContents = Utils.Shuffle(_lineContents);
        }


        void Hint(Vector3 from, Vector3 to) {
            // Clears and stops the particles before moving the emitter, so particles from the
            // previous hint do not linger at the old spot.
            _hintParticles.Clear();
            _hintParticles.Stop();
            _hintParticles.transform.position = from;
            _hintParticles.gameObject.SetActive(true);
            _hintParticles.transform.DOMove(to, 4f);
            _hintParticles.Play();
        }


        /// <summary>
        /// Each call adds 45 to 135 degrees to the azimuth, e.g. 0, then 100, then 160. Consecutive
        /// messages therefore never share an angle. _message keeps only the latest message.
        /// </summary>
        public void ShowMessage(string message, Action OnCompleted) {
            var messageGameObject = Utils.duplicate(_messageTemplate.gameObject, transform, true);
            _message = messageGameObject.GetComponent<CryptMessage>();

            var randomizedAzimuthOffset = UnityEngine.Random.Range(45f, 135f);
            _currentAzimuth += randomizedAzimuthOffset;
            var angle = Quaternion.Euler(0, 0, _currentAzimuth);
            // World position at MessageCenterDistance from the world origin.
            var newPos = (angle * Vector2.up) * MessageCenterDistance;
            _message.transform.position = newPos;
            _message.SpawnMessage(message);
            _message.OnFinished = OnCompleted;

            var playerPos = Game.Player.transform.position;
            Hint(playerPos, _message.transform.position);
        }
    }
}
