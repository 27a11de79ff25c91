/*
 * Shows a short-lived UI arrow from the player toward a world target. Point resets the arrow,
 * positions it and starts the FlyArrow coroutine. Update re-aims the arrow each frame from the
 * player's and target's screen positions. The coroutine moves the arrow's distance from the player
 * outward at 600 pixels per second. When the arrow reaches the target's on-screen distance or 800
 * pixels, the coroutine hides the whole object.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SocialPlatforms;

namespace Melnelin
{
    public class WorldPointer : MonoBehaviour
    {
        /// <summary>
        /// Pixels from the player's screen position where the arrow and the distance label start.
        /// </summary>
        private readonly float StartOffset = 50f;

        public RectTransform OriginPosition;
        public RectTransform OriginRotation;
        public RectTransform DistanceLabelPivot;
        public Animation AnimateFlash;

        private Transform _target;

        private float _arrowOffset;
        private float _distanceToTarget;
        private float _distanceToTargetPixels;
        private ParticleSystem _particles;
        private bool _showDistance;

        private void Awake()
        {
            _particles = OriginPosition.GetComponentInChildren<ParticleSystem>();
        }

        public void Point(Transform target, float delay = 0f, float sustain = 0f)
        {
            // Stops an earlier flight, so a new Point call restarts the arrow from the start
            // offset.
            StopAllCoroutines();

            _arrowOffset = StartOffset;
            _target = target;
            gameObject.SetActive(true);
            _showDistance = false;
            DistanceLabelPivot.gameObject.SetActive(false);

            // Positions the arrow and measures the distances before the first frame, so the flash
            // starts in place.
            SyncPosition();
            SyncRotation();

            AnimateFlash.Stop();
            AnimateFlash.Play("WorldPointerFlash");

            // Particles are cleared and kept off until the arrow starts to fly.
            _particles.Clear();
            _particles.gameObject.SetActive(false);

            StopAllCoroutines();
            StartCoroutine(FlyArrow(delay, sustain));
        }

        private void Update()
        {
            if (_target != null)
            {
                SyncPosition();
                SyncRotation();
            }
        }

        private IEnumerator FlyArrow(float delay, float sustain)
        {
            // Total wait before flying is delay plus 0.15 s.
            yield return new WaitForSeconds(delay);
            yield return new WaitForSeconds(0.15f);
            _particles.gameObject.SetActive(true);

            // Uses the world distance from the latest SyncPosition; targets 2 units or closer get
            // no distance label.
            if (_distanceToTarget > 2f)
            {
                _showDistance = true;
            }

            const float flySpeedPixels = 600f;

            Game.Audio.PlaySound("ui/app_Close");

            // MoveTowards does not overshoot. A target 300 px away is reached from 50 px in about
            // 0.42 s, while a farther one stops at 800 px.
            while (_arrowOffset < 800f && _arrowOffset < _distanceToTargetPixels)
            {
                _arrowOffset = Mathf.MoveTowards(_arrowOffset, _distanceToTargetPixels, Time.deltaTime * flySpeedPixels);
                yield return new WaitForEndOfFrame();
            }

            // The mark is played only if the arrow reached the target; an arrow stopped at 800 px
            // hides at once.
            if (_arrowOffset >= _distanceToTargetPixels)
            {
                AnimateFlash.Play("WorldPointerMarkX");
                yield return new WaitForSeconds(0.4f + sustain);
            }

            Debug.Log(name + " ARROW DONE!");

            gameObject.SetActive(false);
        }

        private void SyncPosition()
        {
            Vector2 playerUI = Utils.WorldToUIposition(Game.Player.Controlled.transform.position, transform as RectTransform, Game.Camera.SceneCamera);
            Vector2 targetUI = Utils.WorldToUIposition(_target.position, transform as RectTransform, Game.Camera.SceneCamera);

            _distanceToTarget = Vector3.Distance(Game.Player.Controlled.transform.position, _target.position);
            _distanceToTargetPixels = (playerUI - targetUI).magnitude;

            // The label is placed and filled only once per flight, when it first turns on, and
            // then stays where it was put.
            if (_showDistance && !DistanceLabelPivot.gameObject.activeSelf)
            {
                DistanceLabelPivot.gameObject.SetActive(true);
                Vector2 pivotAnchor = Vector2.MoveTowards(playerUI, targetUI, StartOffset);
                DistanceLabelPivot.anchoredPosition = pivotAnchor;
                // Shows the world distance rounded to a whole number with an "m" suffix.
                DistanceLabelPivot.GetComponentInChildren<TMP_Text>().SetText(string.Format("{0} m", Mathf.RoundToInt(_distanceToTarget)));
            }

            // The arrow sits _arrowOffset pixels from the player along the line to the target,
            // never past the target.
            Vector2 arrowAnchor = Vector2.MoveTowards(playerUI, targetUI, _arrowOffset);
            OriginPosition.anchoredPosition = arrowAnchor;
        }

        private void SyncRotation()
        {
            Transform from = Game.Player.Controlled.transform;
            float angle = Utils.Vector2Angle(_target.position - from.position);
            // The angle Utils.Vector2Angle gives for the player-to-target direction is negated
            // into the arrow's z rotation.
            OriginRotation.eulerAngles = new Vector3(0f, 0f, -angle);
        }
    }
}
