/*
 * Runs the overworld map, where the player steers a ship between region points and lands to load a
 * region's scene. Start places the ship at the region matching the previous scene, labels or hides
 * points according to state tokens, and subscribes to token events. Update shows or hides the
 * player and the ship from tokens, applies ship physics, finds an active point within one unit,
 * and shows tutorial, approach or landing hints. Land plays the landing animation, drifts the ship
 * onto the point and calls Loading.LoadRemote. Setting the "mapLand" token forces a landing at
 * point "M".
 */
using NaughtyAttributes;
using Melnelin;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class PlanetMap : MonoBehaviour
    {
        public const string TokenMovedShip = "_movedShip";

        public const string TokenLanding = "landing";

        /// <summary>
        /// The token prefixes combine differently: enabled and entering are joined with a region
        /// Id, while visited is joined with a region Scene.
        /// </summary>
        private const string TokenPrefixEnabled = "enabled";

        public const string TokenPrefixVisited = "visited";

        public const string TokenPrefixEntering = "map_entering_";

        public const string TokenMapShipOff = "mapShipOff";

        public const string TokenPlayerVisible = "_playerVisible";

        /// <summary>
        /// Each point's transform name must equal a region Id, because lookups match by name.
        /// </summary>
        public List<Transform> Points;

        public GameObject DetailCamera;

        public Rigidbody2D Ship;

        public Transform ShipBody;

        public Animation ShipAnimation;

        public Transform ShipShadow;

        public float ShipAcceleration = 10f;

        public float ShipDampSpeed = 10f;

        public float ShipRotationSpeed = 10f;

        public float ShipMaxSpeed = 10f;

        /// <summary>
        /// The ship's own velocity, built from input and copied to the rigidbody every frame.
        /// </summary>
        private Vector2 ShipSpeed;

        private RegionData NearPoint;

        private Transform NearPointPosition;

        private bool landing = false;

        private bool _navigationTutorial;

        /// <summary>
        /// Counts how far the ship has moved while the navigation tutorial is showing. The tutorial
        /// ends after 2 units.
        /// </summary>
        private float travelledDistance;

        private TextStrings.Entry _navHintGamepad;

        private TextStrings.Entry _navHintKeys;

        private TextStrings.Entry _hintApproach;

        /// <summary>
        /// Cache passed by ref to T.Fn so the landing hint text can be reused between frames.
        /// </summary>
        private TextStrings.CachedText _hintLand = null;
        /// <summary>
        /// Returns the first point whose name equals id, or null if there is none, because
        /// List.Find returns the default value.
        /// </summary>
        private Transform GetPointPosition(string id)
        {
            return Points.Find((Transform x) => x.name == id);
        }

        private void Start()
        {
            Game.Camera.Shake(3, 10);
            Game.Director.OnTokenSet += OnTokenSet;
            // True means the tutorial was already finished in an earlier visit.
            _navigationTutorial = Game.State.HasToken(TokenMovedShip);
            if (!string.IsNullOrEmpty(Game.PreviousScene))
            {
                // Uses a prefix match, so the first region whose Scene begins with the previous
                // scene's name is chosen.
                RegionData regionData = Game.Assets.RegionData.Regions.Find((RegionData x) => x.Scene.StartsWith( Game.PreviousScene));
                if (regionData != null)
                {
                    Transform pointPosition = GetPointPosition(regionData.Id);
                    Vector3 position = pointPosition.position;
                    // Keeps the camera's own depth so only its x and y move to the point.
                    position.z = DetailCamera.transform.position.z;
                    DetailCamera.transform.position = position;

                    Ship.transform.position = pointPosition.position;
                    DetailCamera.SetActive(true);
                }

            }

            foreach (RegionData region in Game.Assets.RegionData.Regions)
            {
                var regionPoint = GetPointPosition(region.Id);
                string text = T.Fn("fn_planetmap_" + region.Id.ToLower());
                // A region is revealed if it was visited, if AllData is set, or if it is always
                // visible. Otherwise its caption becomes "???" unless CaptionAlwaysVisible is set.
                if (Game.State.HasToken(TokenPrefixVisited + region.Scene) || UIData.AllData || region.AlwaysVisible || UIData.AllData)
                {
                    regionPoint.Find("Unknown").gameObject.SetActive(false);
                }
                else if (!region.CaptionAlwaysVisible)
                {
                    text = "???";
                }
                regionPoint.GetComponentInChildren<TMP_Text>().SetText(text);
                // Points that are not always visible stay hidden until an enabled token for that
                // region Id exists.
                if (!region.AlwaysVisible && !Game.State.HasToken(TokenPrefixEnabled + region.Id))
                {
                    GetPointPosition(region.Id).gameObject.SetActive(false);
                }
            }

            StartCoroutine(StartMap());

            // The arrival animation plays first, then the queued looping animation.
            ShipAnimation.Play("planetMapShipArrive");
            ShipAnimation.PlayQueued("planetMapShip");

            Game.RoomList.SceneName = Loading.Map;
            Debug.Log("Set Scene Name " + Game.RoomList.SceneName);

            _navHintGamepad = T.FnE("fn_planetmap_navhint_gamepad");
            _navHintKeys = T.FnE("fn_planetmap_navhint_keys");
            _hintApproach = T.FnE("fn_planetmap_approach_hint");
        }

        /// <summary>
        /// Reacts to the "mapLand" token by landing at region "M". The token is then removed, so
        /// each set causes one landing.
        /// </summary>
        private void OnTokenSet(string token)
        {
            if (token != null && token == "mapLand")
            {
                RegionData regionData = Game.Assets.RegionData.Regions.Find((RegionData x) => x.Id == "M");
                Transform landingPointTransform = Points.Find((Transform x) => x.name == "M");
                StartCoroutine(Land(regionData, landingPointTransform));
                Game.State.RemoveToken("mapLand");
            }
        }

        private void Update()
        {
            bool shipOn = !Game.State.HasToken(TokenMapShipOff);
            bool playerVisible = Game.State.HasToken(TokenPlayerVisible);
            // The player follows the _playerVisible token. When hidden, the player is parented to
            // ShipBody at its local origin so it travels with the ship; when shown, it is parented
            // back to the current room.
            if (Game.Player.gameObject.activeSelf != playerVisible)
            {
                Game.Player.gameObject.SetActive(playerVisible);
                if (playerVisible)
                {
                    Game.Player.transform.SetParent(Game.CurrentRoom.transform);
                }
                else
                {
                    Game.Player.transform.SetParent(ShipBody);
                    Game.Player.transform.localPosition = Vector2.zero;
                }
            }

            if (Ship.gameObject.activeSelf != shipOn)
            {
                Ship.gameObject.SetActive(shipOn);
            }

            if (shipOn)
            {
                UpdateShipMovement();
            }
        }

        private void UpdateShipMovement()
        {
            // Input is ignored while landing, while movement is disabled, and during the first
            // second of the room.
            bool canMove = !landing && Game.Player.ControlsMovementEnabled && Game.RoomTime > 1f;
            Vector2 movement = Vector2.zero;
            if (canMove)
            {
                movement = GameInput.GetMovement();
            }
            // A 0.2 deadzone filters stick noise.
            if (movement.magnitude > 0.2f)
            {
                // With full input, an acceleration of 10 and a frame of 0.02 s, speed grows by 0.2
                // per frame, and its magnitude is then capped at ShipMaxSpeed.
                ShipSpeed += movement * ShipAcceleration * Time.deltaTime;
                ShipSpeed = Vector3.ClampMagnitude(ShipSpeed, ShipMaxSpeed);
                float target = -Utils.Vector2Angle(ShipSpeed);
                // Turns the body toward the heading at no more than ShipRotationSpeed degrees per
                // second.
                ShipBody.transform.eulerAngles = Vector3.forward * Mathf.MoveTowardsAngle(ShipBody.transform.eulerAngles.z, target, Time.deltaTime * ShipRotationSpeed);
            }
            else
            {
                // With no input, speed falls linearly, so at the defaults a speed of 10 reaches
                // zero in one second.
                ShipSpeed = Vector3.MoveTowards(ShipSpeed, Vector2.zero, ShipDampSpeed * Time.deltaTime);
            }
            Ship.velocity = ShipSpeed;
            // Coasting also counts toward the tutorial distance.
            travelledDistance += Ship.velocity.magnitude * Time.deltaTime;
            ShipShadow.transform.rotation = ShipBody.transform.rotation;
            float landingDistance = 1f;
            NearPoint = null;
            NearPointPosition = null;
            if (Game.RoomTime > 1f)
            {
                // Takes the first active point in list order that lies within landingDistance,
                // which is not necessarily the closest one.
                for (int i = 0; i < Points.Count; i++)
                {
                    if (Points[i].gameObject.activeSelf && Vector3.Distance(Ship.transform.position, Points[i].transform.position) < landingDistance)
                    {
                        NearPointPosition = Points[i];
                        NearPoint = Game.Assets.RegionData.Regions.Find((RegionData x) => x.Id == NearPointPosition.name);
                        break;
                    }
                }
                if (canMove)
                {
                    // Until the tutorial finishes, only the navigation hint is shown and landing
                    // is not offered.
                    if (!_navigationTutorial)
                    {
                        if (travelledDistance < 2f)
                        {
                            if (GameInput.IsUsingGamepad)
                            {
                                Game.UI.Captions.AddControlHint(_navHintGamepad.Get());
                            }
                            else
                            {
                                Game.UI.Captions.AddControlHint(_navHintKeys.Get());
                            }
                        }
                        else
                        {
                            Game.State.SetToken(TokenMovedShip);
                            _navigationTutorial = true;
                        }
                    }
                    else if (NearPoint != null)
                    {
                        Game.UI.Captions.AddControlHint(T.Fn("fn_planetmap_land_hint", "Action", ref _hintLand));
                        Game.UI.SceneHUD.MarkObject = NearPointPosition.gameObject;
                        // A landing starts only when Game.Trigger returns false for this region's
                        // map_entering_ token.
                        if (GameInput.GetButtonDown("Action") && !Game.Trigger(TokenPrefixEntering + NearPoint.Id))
                        {
                            StartCoroutine(Land(NearPoint, NearPointPosition));
                        }
                    }
                    else
                    {
                        Game.UI.Captions.AddControlHint(_hintApproach.Get());
                    }
                }
            }
        }

        /// <summary>
        /// Disables the detail camera after 0.1 s, then shows the map UI one second later.
        /// </summary>
        private IEnumerator StartMap()
        {
            yield return new WaitForSeconds(0.1f);
            DetailCamera.SetActive(false);
            yield return new WaitForSeconds(1f);
            Game.UI.PlanetMap.SetActive(true);
        }

        /// <summary>
        /// Setting landing blocks ship input. Off-screen regions fly left without the landing
        /// token. The loop moves the ship toward the point at 1 unit per second for about one
        /// second of frame time, then loads the region's scene.
        /// </summary>
        private IEnumerator Land(RegionData landingPoint, Transform landingPointTransform)
        {
            landing = true;
            Game.UI.PlanetMap.SetActive(false);
            Vector3 pointPosition = landingPointTransform.position;
            Vector3 position = landingPointTransform.position;
            position.z = DetailCamera.transform.position.z;
            DetailCamera.transform.position = position;
            if (landingPoint.OffScreen)
            {
                ShipAnimation.Play("planetMapShipFlyLeft");
            }
            else
            {
                DetailCamera.SetActive(true);
                ShipAnimation.Play("planetMapShipLand");
                Game.State.SetToken(TokenLanding);
            }
            for (float f = 0f; f < 1f; f += Time.deltaTime)
            {
                Ship.transform.position = Vector3.MoveTowards(Ship.transform.position, pointPosition, Time.deltaTime * 1f);
                yield return new WaitForEndOfFrame();
            }
            Loading.LoadRemote(landingPoint.Scene, null, Loading.Purpose.Normal, null);
        }
    }
}
