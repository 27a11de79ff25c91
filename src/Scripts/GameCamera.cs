/*
 * Coordinates the scene's cameras: switches Cinemachine virtual-camera states through an animator
 * and keeps the lightmap and shadow cameras' orthographic size equal to the scene camera's. It
 * also computes a random shake offset that decays over time, exposed through ShakeOffset. Each
 * frame it makes sure the active virtual camera carries a CameraShake extension. It turns the
 * world-rendering cameras off while the fullscreen inventory, fix or food UI is shown, and in the
 * Drive state steers the framing screen position toward the direction of movementVelocity. A shake
 * runs its sustain phase at full amplitude, then a decline phase with linearly falling amplitude.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Cinemachine;
using FMODUnity;

namespace Melnelin {
    public class GameCamera : MonoBehaviour {

        public Animator CameraStateAnimator;
        public Camera SceneCamera;
        public Camera LightmapAmbientCamera;
        public Camera LightmapAdditiveCamera;
        public Camera ShadowsCamera;
        public Camera UICamera;
        public SubmapCamera SubmapCamera;
        public ColorGradingEffect ColorGradingEffect;

        public CinemachineBrain Brain;
        public Animator CameraEffectAnimator;
        public LineRenderer DebugLineRenderer;
        public ManualCamera ManualCamera;

        public SpaceCamera SpaceCamera;
        public CinemachineStateDrivenCamera StateCamera;
        public CinemachineVirtualCamera DriveCamera;
        public CinemachineVirtualCamera DockCamera;
        public CinemachineVirtualCamera WalkCamera;
        public CinemachineVirtualCamera TalkCamera;
        public float ShakeAmplitude;
        public float ShakeSustain;
        public float ShakeDecline;
        /// <summary>
        /// Keeps the starting decline time, while ShakeDecline counts down, so GetCurrentShake can
        /// compute the fraction remaining.
        /// </summary>
        public float ShakeDeclineDuration;
        public GameObject SleepEffect;

        public float LookAheadSpeed = 0.5f;
        Vector2 _currentShakeOffset;
        public Vector2 ShakeOffset { get { return _currentShakeOffset; } }

        /// <summary>
        /// Cached so the camera enable flags are only written when the UI state changes.
        /// </summary>
        bool _sceneCameraEnabled = true;
        string currentState;
        /// <summary>
        /// Set by other code and read only in UpdateLookAhead.
        /// </summary>
        public Vector2 movementVelocity { get; set; }
        Vector2 camOffset;
        Vector3 lastCameraPosition;

        /// <summary>
        /// Points every child camera and the talk camera at the player, then plays the animator
        /// state with this name. For Drive, the offset restarts at screen centre (0.5, 0.5) before
        /// look-ahead resumes.
        /// </summary>
        public void SwitchState(string newState) {
            Debug.Log("CAMERA STATE " + newState);
            foreach (var child in StateCamera.ChildCameras) {
                ((CinemachineVirtualCamera)child).Follow = Game.Player.transform;
            }
            TalkCamera.Follow = Game.Player.transform;

            CameraStateAnimator.Play(newState);
            currentState = newState;
            if (newState == "Drive") {
                camOffset = Vector2.one * 0.5f;
                UpdateLookAhead();
            }
        }

        /// <summary>
        /// Replaces any shake in progress rather than adding to it.
        /// </summary>
        public void Shake(float amplitude, float sustain, float decline = 0f) {
            ShakeAmplitude = amplitude;
            ShakeSustain = sustain;
            ShakeDecline = decline;
            ShakeDeclineDuration = decline;
        }

        // Update is called once per frame
        void Update() {
            if (currentState == "Drive") {
                UpdateLookAhead();
            }
            if (Brain != null && Brain.ActiveVirtualCamera != null) {
                // Assumes the active camera is a CinemachineVirtualCameraBase; the extension is
                // added once and found by GetComponent on later frames.
                var camera = (CinemachineVirtualCameraBase)Brain.ActiveVirtualCamera;
                var shake = Brain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponent<CameraShake>();
                if (shake == null) {
                    shake = camera.gameObject.AddComponent<CameraShake>();
                    camera.AddExtension(shake);
                }
            }

            // Decline only counts down once sustain has reached zero, so Shake(a, 1, 2) lasts 3 s
            // in total.
            if (ShakeSustain > 0f) {
                ShakeSustain = Mathf.MoveTowards(ShakeSustain, 0f, Time.deltaTime);
            } else if (ShakeDecline > 0f) {
                ShakeDecline = Mathf.MoveTowards(ShakeDecline, 0f, Time.deltaTime);
            }

            SyncLightCameras();
            UpdateCameraShake(GetCurrentShake(), Time.deltaTime);

            // The world cameras are disabled while any of the three fullscreen panels is visible.
            bool enabled = !Game.UI.Inventory.IsVisibleFullscreen &&
                !Game.UI.Fix.IsVisibleFullscreen &&
                !Game.UI.Food.IsVisibleFullscreen;
            if (enabled != _sceneCameraEnabled) {
                _sceneCameraEnabled = enabled;
                SceneCamera.enabled = _sceneCameraEnabled;
                LightmapAmbientCamera.enabled = _sceneCameraEnabled;
                LightmapAdditiveCamera.enabled = _sceneCameraEnabled;
                ShadowsCamera.enabled = _sceneCameraEnabled;
            }

            // turn off TalkCamera if player is back to walking
            if (TalkCamera.gameObject.activeSelf && Game.Player.ControlsMovementEnabled) {
                TalkCamera.gameObject.SetActive(false);
            }
        }

        float GetCurrentShake() {
            if (ShakeSustain > 0f) {
                return ShakeAmplitude;
            } else if (ShakeDecline > 0f) {
                // With amplitude 10, a decline duration of 2 and 0.5 s left, this gives 10 * 0.25
                // = 2.5. The branch is skipped once ShakeDecline is 0, so a zero duration is never
                // divided by here.
                return ShakeAmplitude * (ShakeDecline / ShakeDeclineDuration);
            }
            return 0f;
        }

        /// <summary>
        /// A fresh offset is drawn each frame, not accumulated, and it scales with deltaTime. A
        /// shake of 10 at 60 fps gives at most about 0.17 per axis, so the cap of 5 only bites for
        /// large shakes or long frames.
        /// </summary>
        void UpdateCameraShake(float shake, float deltaTime) {
            if (shake > 0f) {
                float maxShake = 5f;
                _currentShakeOffset.x = UnityEngine.Random.Range(-1f, 1f) * deltaTime * shake;
                _currentShakeOffset.y = UnityEngine.Random.Range(-1f, 1f) * deltaTime * shake;

                _currentShakeOffset = Vector3.ClampMagnitude(_currentShakeOffset, maxShake);
            } else {
                _currentShakeOffset.x = 0f;
                _currentShakeOffset.y = 0f;
            }
        }

        void SyncLightCameras() {
            LightmapAmbientCamera.orthographicSize = SceneCamera.orthographicSize;
            LightmapAdditiveCamera.orthographicSize = SceneCamera.orthographicSize;
            ShadowsCamera.orthographicSize = SceneCamera.orthographicSize;
        }

        public void SetShadowsActive(bool active) {
            GetComponentInChildren<LightmapCombinedOverlay>().Shadows = active;
        }

        public CinemachineVirtualCamera CurrentCamera { get { return (CinemachineVirtualCamera)StateCamera.LiveChild; } }

        void UpdateLookAhead() {
            if (StateCamera.LiveChild == null) {
                return;
            }

            var cam = (CinemachineVirtualCamera)StateCamera.LiveChild;
            var transposer = cam.GetCinemachineComponent<CinemachineFramingTransposer>();
            // Starts from the current offset, so an axis whose speed is 0.5 or less keeps its
            // present value.
            var off = camOffset;
            float minVelo = 0.5f;
            float newScreenOffset = 0.25f;
            if (Mathf.Abs(movementVelocity.x) > minVelo) {
                // Moving right sets screen X to 0.25, moving left to 0.75; up sets screen Y to
                // 0.75, down to 0.25.
                off.x = movementVelocity.x > 0f ? newScreenOffset : 1 - newScreenOffset;
            }
            if ( Mathf.Abs(movementVelocity.y) > minVelo) {
                off.y = movementVelocity.y > 0f ? 1- newScreenOffset: newScreenOffset;
            }

            // At LookAheadSpeed 0.5 per second, sliding from 0.5 to 0.25 takes 0.5 s.
            camOffset = Vector2.MoveTowards(camOffset, off, LookAheadSpeed * Time.deltaTime);
            transposer.m_ScreenX = camOffset.x;
            transposer.m_ScreenY = camOffset.y;
        }

        public void SetGlitch(bool on, bool instant = false) {
            CameraEffectAnimator.SetBool("Glitch", on);
            // Playing the state jumps straight to the glitch instead of waiting for the animator
            // transition from the bool.
            if (instant)
                CameraEffectAnimator.Play("Glitch");
        }

        /// <summary>
        /// Orthographic size is the half-height, and half-width is that times the aspect. At size 5
        /// and 1920x1080 the half-width is about 8.89. Radius widens both bounds, and Z is ignored.
        /// </summary>
        public bool IsOnScreen(Vector3 worldPosition, float radius = 0f) {
            Vector2 localPos = SceneCamera.transform.InverseTransformPoint(worldPosition);

            float orthoSize = SceneCamera.orthographicSize;
            float aspectRatio = (float)SceneCamera.pixelWidth / (float)SceneCamera.pixelHeight;
            float orthoWidth = orthoSize * aspectRatio;

            return Mathf.Abs(localPos.x) < orthoWidth + radius && Mathf.Abs(localPos.y) < orthoSize + radius;
        }

        public void AfterPlayerTeleported() {
            foreach (var child in StateCamera.ChildCameras) {
                var c = (CinemachineVirtualCamera)child;
                bool wasEnabled = c.enabled;
                // Each camera is disabled while it is warped and moved onto the player, then
                // restored to its previous enabled state.
                c.enabled = false;
                c.OnTargetObjectWarped(Game.Player.Controlled.transform, Vector3.zero);
                c.transform.position = Game.Player.Controlled.transform.position;
                c.enabled = wasEnabled;
            }
            Game.Camera.CurrentCamera.OnTargetObjectWarped(Game.Player.Controlled.transform, Vector3.zero);
        }
    }
}
