/*
 * Runs the player's drone service: a menu that, once signal and location checks pass, offers to
 * deliver stored items, pick up nearby ones, or ride a drone taxi to the ship or to visited
 * locations. Menu choices lead to paged lists or area selection. Each chosen action starts a
 * coroutine that spawns a drone animation prefab, moves the shared drone camera, and advances on
 * named animation events ("pick", "drop", "done"). Stored items live as game-state tokens. The
 * _active flag and the _checkedOut set are kept on this component and shared by every flight.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Drones : MonoBehaviour
    {
        /// <summary>
        /// Menu offers the taxi entry only while the game state holds this token and the room is
        /// outdoors.
        /// </summary>
        public static string TokenTaxi = "taxi";
        public static string TriggerTaxiUnlocked = "drone_taxi_unlocked";

        /// <summary>
        /// Prefix for state tokens marking an item as stored with the drones, joined to the id with
        /// no separator: PickupCoroutine sets "stored" + id and HasStored reads it, so id "x" is
        /// stored when token "storedx" exists.
        /// </summary>
        private const string TokenPrefixStored = "stored";
        /// <summary>
        /// Fired in PickupCoroutine only when the item's stored token was absent before that
        /// pickup.
        /// </summary>
        private const string TriggerPrefixJustStored = "drone_stored_";
        /// <summary>
        /// Fired on every pickup, but suffixed with the picked object's name rather than its
        /// deliverable id.
        /// </summary>
        private const string TriggerPrefixStored = "stored_";
        /// <summary>
        /// Suffixed with the deliverable id after each drop; the next prefix is suffixed with the
        /// name of the Location that holds the delivery point.
        /// </summary>
        private const string TriggerPrefixJustDelivered = "drone_delivered_";
        private const string TriggerPrefixJustDeliveredTo = "drone_delivered_to_";
        private const string TriggerAfterTaxi = "after_taxi";
        /// <summary>
        /// While this token is set, Call fires "drone_no_signal" and opens nothing.
        /// </summary>
        private const string NoDroneSignalToken = "NoDroneSignal";
        private const string TriggerTaxiLocked = "drone_taxi_locked";

        /// <summary>
        /// Read from the asset data on every access, so no copy is cached here.
        /// </summary>
        public List<DeliverableData> DeliverableData { get { return Game.Assets.DroneData.Deliverables; } }
        public GameObject DeliveringPrefab;
        public GameObject PickingPrefab;

        /// <summary>
        /// Single camera shared by all flight coroutines; each moves it to the drone position,
        /// enables it, and disables it when its animation ends.
        /// </summary>
        [SerializeField] private GameObject DronesCamera;
        [SerializeField] private GameObject ArmchairPrefab;

        /// <summary>
        /// Set true at the start of each flight coroutine and false at its end, so Call shows a
        /// "delivery in progress" warning instead of the menu while a flight runs.
        /// </summary>
        private bool _active = false;
        /// <summary>
        /// Ids of stored items currently out in the world; GetDeliverableActions skips them so one
        /// item cannot be delivered twice. DeliverCoroutine adds to it, and SetCheckedOut lets
        /// other code clear it.
        /// </summary>
        private HashSet<string> _checkedOut = new HashSet<string>();

        /// <summary>
        /// Destination list built when SelectTaxiDestination runs with updatePoints true, then
        /// reused unchanged while the player pages through it.
        /// </summary>
        private List<TaxiPoint> _taxiPoints;
        /// <summary>
        /// Result of the last unlock check in SelectTaxiDestination; it decides whether the
        /// locked-region option is shown.
        /// </summary>
        private bool _taxiUnlocked = false;

        private void Start()
        {
            // Listens for director tokens so that setting "dronesDeliverToPlayer" plays the
            // deliver-to-player animation.
            Game.Director.OnTokenSet += OnTokenSet;
        }
        
        private void OnTokenSet(string token)
        {
            if (token == "dronesDeliverToPlayer")
            {
                StartCoroutine(DeliverToPlayerCoroutine());
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins: no-signal token, a flight already
        /// active, a space room, then not outdoors; only when all pass does the menu open.
        /// </summary>
        public void Call()
        {
            if (Game.State.HasToken(NoDroneSignalToken))
            {
                Game.Trigger("drone_no_signal");
                return;
            }
            if (_active)
            {
                Game.UI.Status.Show(T.Fn("fn_drone_deliveryprogress"), UIStatus.StatusType.Warning);
                return;
            }
            if (Game.CurrentRoom.Space == true)
            {
                Game.UI.Status.Show(T.Fn("fn_drone_nosignal"), UIStatus.StatusType.Warning);
                return;
            }
            if (Game.CurrentRoom.IsOutdoors() == false)
            {
                Game.UI.Status.Show(T.Fn("fn_drone_outside"), UIStatus.StatusType.Warning);
                return;
            }
            Menu();
        }

        /// <summary>
        /// Builds the root menu. Pickup markers for deliverables near the player are shown first
        /// and cleared again by any exit path.
        /// </summary>
        private void Menu()
        {
            UpdatePickupMarkers();
            List<UIMessage.Option> options = new List<UIMessage.Option>();
            List<UIMessage.Option> deliverableActions = GetDeliverableActions();
            // Up to two deliverable items are listed directly; three or more collapse into one
            // Deliver entry that opens the paged list, so four stored items appear as a single
            // option.
            if (deliverableActions.Count <= 2)
            {
                options.AddRange(deliverableActions);
            }
            else
            {
                options.Add(new UIMessage.Option()
                {
                    text = T.Fn("fn_drone_menu_deliver"),
                    action = () => SelectDeliverable(deliverableActions, 0)
                });
            }
            options.Add(new UIMessage.Option()
            {
                text = T.Fn("fn_drone_menu_pickup"),
                action = () => SelectPickupTarget()
            });
            if (options.Count == 0)
            {
                Game.Trigger("drone_no_actions");
                return;
            }
            // Taxi needs both an outdoor room and the taxi token; being on an interior floor is
            // checked later, in SelectTaxiDestination.
            if (Game.CurrentRoom.IsOutdoors() == true && Game.State.HasToken(TokenTaxi))
            {
                options.Add(new UIMessage.Option()
                {
                    text = T.Fn("fn_drone_menu_taxi"),
                    action = () => SelectTaxiDestination(true)
                });
            }
            Game.Audio.PlaySound("ui/app_Open");
            // The goodbye option is always last and only clears the pickup markers.
            options.Add(new UIMessage.Option()
            {
                text = T.Fn("fn_drone_menu_bye"),
                action = () => ExitDrones()
            });
            Game.UI.Message.Show("Operator: " + T.Fn("fn_drone_menu_prompt"), options: options);
        }

        public bool HasStored(string id)
        {
            return Game.State.HasToken(TokenPrefixStored + id);
        }

        /// <summary>
        /// Lists items that are stored, not checked out and droppable, in asset order, with
        /// "_ITEMNAME_" in the localized template replaced by each item's name.
        /// </summary>
        private List<UIMessage.Option> GetDeliverableActions()
        {
            List<UIMessage.Option> options = new List<UIMessage.Option>();
            string deliverText = T.Fn("fn_drone_menu_deliveritem");
            foreach (DeliverableData target in DeliverableData)
            {
                if (HasStored(target.Id) && !_checkedOut.Contains(target.Id) && target.Droppable)
                {
                    string text = deliverText.Replace("_ITEMNAME_", target.GetName());
                    options.Add(new UIMessage.Option()
                    {
                        text = text,
                        action = () => Deliver(target)
                    });
                }
            }
            return options;
        }

        /// <summary>
        /// Backed by a HashSet, so adding an id twice or removing an absent id changes nothing.
        /// </summary>
        public void SetCheckedOut(string id, bool checkedOut)
        {
            if (checkedOut)
            {
                _checkedOut.Add(id);
            }
            else
            {
                _checkedOut.Remove(id);
            }
            Debug.Log($"Deliverable {id} checked out {checkedOut}");
        }

        /// <summary>
        /// Items with a DeliveryPointId must land at the active radar point of that name nearest
        /// the controlled character. Other items drop anywhere within their DropRadius that the
        /// player picks. Cancelling the selector clears the markers.
        /// </summary>
        private void Deliver(DeliverableData deliverable)
        {
            ClearPickupMarkers();
            Transform deliverPoint = null;
            if (!string.IsNullOrEmpty(deliverable.DeliveryPointId))
            {
                List<Transform> deliverPoints =
                    Game.CurrentRoom.RadarPoints.FindAll(x => x != null && x.name == deliverable.DeliveryPointId && x.gameObject.activeInHierarchy)
                    .ConvertAll(x => x.transform);
                // No active point with that name in this room: warn, fire "drone_no_drop_point",
                // and start no flight.
                if (deliverPoints.Count == 0)
                {
                    Game.UI.Status.Show(T.Fn("fn_drone_pointnotfound"), UIStatus.StatusType.Warning);
                    Game.Trigger("drone_no_drop_point");
                    return;
                }
                deliverPoint = Utils.GetNearest(Game.Player.Controlled.transform.position, deliverPoints);
            }
            Game.UI.AreaSelector.ShowSelectable(AreaSelector.Purpose.Drop, deliverable.DropRadius, deliverPoint, (Vector3 areaPosition) =>
            {
                StartCoroutine(DeliverCoroutine(deliverable, areaPosition));
            }, () => ExitDrones());
        }

        /// <summary>
        /// Pages the deliverable options, five per page, or three when the text-size setting is
        /// Large. The page callback rebuilds this same menu for the new page.
        /// </summary>
        private void SelectDeliverable(List<UIMessage.Option> deliverableOptions, int page = 0)
        {
            List<UIMessage.Option> options = new List<UIMessage.Option>();
            int optionLimit = 5;
            if (Game.Settings.GetSettingInt(Settings.Id.TextSize) == (int)UIData.TextSize.Large)
            {
                optionLimit = 3;
            }
            options.AddRange(UIOptPaging.ShowPagedOptions(deliverableOptions, page, (int p) => SelectDeliverable(deliverableOptions, p), optionLimit));
            options.Add(new UIMessage.Option()
            {
                text = T.Fn("fn_drone_menu_nevermind"),
                action = () => ExitDrones()
            });
            Game.UI.Message.Show("Operator: " + T.Fn("fn_drone_menu_promptdelivery"), options: options);
        }

        /// <summary>
        /// Selection uses a 5-unit radius with no anchor; on confirm the chosen position is ignored
        /// and the object the selector reports as SelectedPickable is picked up.
        /// </summary>
        private void SelectPickupTarget()
        {
            Game.UI.AreaSelector.ShowSelectable(AreaSelector.Purpose.Pickup, 5f, null, (Vector3 areaPosition) =>
            {
                Pickup(Game.UI.AreaSelector.SelectedPickable);
            }, () => ExitDrones());
        }

        /// <summary>
        /// Sixty percent of this grid's taxi-capable locations, rounded: with 7 such locations, 7 ×
        /// 0.6 = 4.2 gives 4 required.
        /// </summary>
        public int GetTaxiLocationsRequired()
        {
            return Mathf.RoundToInt(Game.CurrentRoom.Grid.Locations.FindAll(x => x.TaxiDrop != null).Count * 0.6f);
        }

        /// <summary>
        /// A taxi location counts as visited when its "visitedloc" + ID token exists, or for every
        /// such location when UIData.AllData is set.
        /// </summary>
        public List<Location> GetTaxiLocationsVisited()
        {
            return Game.CurrentRoom.Grid.Locations.FindAll(x => x.TaxiDrop != null && (Game.State.HasToken($"visitedloc{x.ID}") || UIData.AllData));
        }

        /// <summary>
        /// Page callback for the taxi list; it passes false so the cached destinations and unlock
        /// state are kept.
        /// </summary>
        private void SelectTaxiDestinationPage(int page)
        {
            SelectTaxiDestination(false, page);
        }

        /// <summary>
        /// Refused while the player stands on an interior floor. The ship is always the first
        /// destination. Visited locations are added, sorted by display name, only once the unlock
        /// threshold is met.
        /// </summary>
        private void SelectTaxiDestination(bool updatePoints = false, int page = 0)
        {
            if (Game.Player.CurrentFloor != null)
            {
                Game.Trigger("drone_taxi_interior");
                return;
            }
            if (updatePoints)
            {
                _taxiPoints = new List<TaxiPoint>();
                _taxiPoints.Add(new TaxiPoint()
                {
                    Name = T.Fn("fn_drone_taxi_myship"),
                    Point = Game.Ship.TaxiDrop
                });
                int locationsRequired = GetTaxiLocationsRequired();
                List<Location> visited = GetTaxiLocationsVisited();
                int locationsVisited = visited.Count;
                // With 4 required and 3 visited the taxi stays locked and lists only the ship;
                // UIData.AllData unlocks it regardless.
                _taxiUnlocked = locationsVisited >= locationsRequired || UIData.AllData;
                if (_taxiUnlocked)
                {
                    visited.Sort((x, y) => x.DisplayName.CompareTo(y.DisplayName));
                    _taxiPoints.AddRange(visited.ConvertAll(x => new TaxiPoint() { Name = x.DisplayName, Point = x.TaxiDrop }));
                }
            }
            List<UIMessage.Option> options = new List<UIMessage.Option>();
            List<UIMessage.Option> taxiOptions = _taxiPoints.ConvertAll(x =>
                new UIMessage.Option()
                {
                    text = "*" + x.Name + "*",
                    action = () => TaxiDropTo(x)
                }
            );
            options.AddRange(UIOptPaging.ShowPagedOptions(taxiOptions, page, SelectTaxiDestinationPage, 5, true));
            // While locked, an extra option fires the locked trigger with "_REGION_" replaced by
            // the current region's name.
            if (!_taxiUnlocked)
            {
                options.Add(new UIMessage.Option()
                {
                text = T.Fn("fn_drone_taxi_else"),
                action = () => Game.Trigger(TriggerTaxiLocked, null, false, null, new List<List<string>>() { new List<string>() { "_REGION_", Game.RoomList.GetRegionName() } })
                });
            }
            options.Add(new UIMessage.Option()
            {
                text = T.Fn("fn_drone_menu_nevermind"),
                action = () => ExitDrones()
            });
            Game.UI.Message.Show("Operator: " + T.Fn("fn_drone_taxi_prompt"), options: options);
        }

        /// <summary>
        /// Every cancel path ends here; it only removes the pickup markers from the HUD.
        /// </summary>
        private void ExitDrones()
        {
            ClearPickupMarkers();
        }

        /// <summary>
        /// Marks every Deliverable within 20 units of the player's position.
        /// </summary>
        private void UpdatePickupMarkers()
        {
            List<Deliverable> deliverables = Utils.GetNear<Deliverable>(Game.Player.transform.position, 20f);
            Game.UI.SceneHUD.ShowDeliverables(deliverables);
        }

        private void ClearPickupMarkers()
        {
            Game.UI.SceneHUD.ShowDeliverables(new List<Deliverable>());
        }

        /// <summary>
        /// Flies one stored item to the chosen spot. The item is spawned under the drone's cargo
        /// container, released on the "drop" event and reparented into the scene, and the flight
        /// ends on "done".
        /// </summary>
        private IEnumerator DeliverCoroutine(DeliverableData deliverable, Vector3 targetPosition)
        {
            _active = true;
            Vector3 dronePosition = targetPosition;
            Transform deliverPoint = null;
            // Repeats the lookup from Deliver, so for point-bound items the drone flies to the
            // nearest point rather than to the selected position.
            if (!string.IsNullOrEmpty(deliverable.DeliveryPointId))
            {
                List<Transform> deliverPoints =
                    Game.CurrentRoom.RadarPoints.FindAll(x => x != null && x.name == deliverable.DeliveryPointId && x.gameObject.activeInHierarchy)
                    .ConvertAll(x => x.transform);
                Transform nearestDeliverPoint = Utils.GetNearest(Game.Player.Controlled.transform.position, deliverPoints);
                dronePosition = nearestDeliverPoint.position;
                deliverPoint = nearestDeliverPoint;

                // If the item names a token that clears its delivery point and that token is
                // missing, the flight aborts before anything is spawned or checked out. The
                // point's collision circles are shown instead.
                if (!string.IsNullOrEmpty(deliverable.DeliveryObstructedUnlessToken) && !Game.State.HasToken(deliverable.DeliveryObstructedUnlessToken))
                {
                    _active = false;
                    Game.UI.Status.Show(T.Fn("fn_drone_point_obstructed"), UIStatus.StatusType.Warning);
                    Game.UI.AreaSelector.ShowCircleAreaCollisions(deliverPoint.position, 2f, deliverPoint.position, 3f);
                    yield break;
                }
            }
            Game.Audio.PlaySound("ui/touch_console");

            // Marked checked out before the flight so the menu stops offering it.
            SetCheckedOut(deliverable.Id, true);
            Game.Player.ControlsEnabled = false;
            GameObject animation = Utils.duplicate(DeliveringPrefab, Game.CurrentRoom.transform, true);
            animation.transform.position = dronePosition;
            DronesCamera.transform.position = dronePosition;
            DronesCamera.SetActive(true);
            Transform cargoContainer = GameObject.Find("DroneCargo").transform;
            // Free drops turn the cargo container so its up axis points from the player toward the
            // drop spot. Local x and y angles are then zeroed, so only the z rotation remains.
            if (deliverPoint == null)
            {
                cargoContainer.transform.up = (dronePosition - Game.Player.transform.position).normalized;
                Vector3 euler = cargoContainer.transform.localEulerAngles;
                euler.x = 0;
                euler.y = 0;
                cargoContainer.transform.localEulerAngles = euler;
            }
            GameObject cargo = Utils.duplicate(deliverable.Prefab, cargoContainer, true);
            Deliverable cargoDeliverable = cargo.GetComponent<Deliverable>();
            // Flags the spawned copy as in transit with a 10-second despawn cooldown while it
            // rides with the drone.
            cargoDeliverable.JustDropped = true;
            cargoDeliverable.Delivering = true;
            cargoDeliverable.DespawnCooldown = 10f;
            // Floor attachment stays off while the cargo hangs under the drone and is turned back
            // on once it is reparented into the scene.
            FloorAttachable floorAttachable = cargo.GetComponent<FloorAttachable>();
            if (floorAttachable != null)
            {
                floorAttachable.enabled = false;
            }
            string animationEvent = null;
            // The listener stores the latest event name in a local, and the loops below poll it
            // once per frame.
            animation.GetComponent<AnimationEventListener>().onEvent = delegate (string e) {
                animationEvent = e;
            };
            while (animationEvent != "drop")
            {
                yield return new WaitForEndOfFrame();
            }
            // Cleared so that the next wait reacts only to an event that arrives after the drop.
            animationEvent = null;
            // Cargo delivered to a point becomes a child of the Location holding that point;
            // otherwise it goes to the room.
            Transform deliveryParent = Game.CurrentRoom.transform;
            if (deliverPoint != null)
            {
                deliveryParent = deliverPoint.GetComponentInParent<Location>().transform;
            }
            cargo.transform.SetParent(deliveryParent);
            cargoDeliverable.Delivering = false;
            Game.Audio.PlaySound("scenes/SaltyDesert/drones_drop");
            Game.Camera.Shake(2f, 0.75f, 0.3f);
            if (floorAttachable != null)
            {
                floorAttachable.enabled = true;
            }
            // Fired after the item is released, and before any DestroyOnDelivered removal.
            Game.Trigger(TriggerPrefixJustDelivered + deliverable.Id, null, true);
            if (deliverPoint != null)
            {
                Game.Trigger(TriggerPrefixJustDeliveredTo + deliverPoint.GetComponentInParent<Location>().name, null, true);
                // The Location trigger gets one frame before the cargo may be destroyed below.
                yield return new WaitForEndOfFrame();
            }
            if (deliverable.DestroyOnDelivered)
            {
                // Deactivated first so it disappears at once; Unity's Destroy only takes effect
                // later in the frame.
                cargo.gameObject.SetActive(false);
                Destroy(cargo.gameObject);
            }
            yield return new WaitForSeconds(0.5f);
            // Controls return half a second after the drop, before the animation has finished.
            Game.Player.ControlsEnabled = true;
            while (animationEvent != "done")
            {
                yield return new WaitForEndOfFrame();
            }
            DronesCamera.SetActive(false);
            // The animation is removed and _active cleared only after "done", so the menu stays
            // blocked until then.
            Destroy(animation.gameObject);
            _active = false;
        }

        private void Pickup(Deliverable deliverable)
        {
            ClearPickupMarkers();
            StartCoroutine(PickupCoroutine(deliverable));
        }

        /// <summary>
        /// Lifts a world deliverable into the drone. hadStored is read before the stored token is
        /// set, so the just-stored trigger fires only when the item was not already stored.
        /// </summary>
        private IEnumerator PickupCoroutine(Deliverable deliverable)
        {
            Game.Audio.PlaySound("ui/touch_console");
            deliverable.BeforePickedUp();
            _active = true;
            bool hadStored = HasStored(deliverable.DeliverableId);
            FloorAttachable floorAttachable = deliverable.GetComponent<FloorAttachable>();
            if (floorAttachable != null)
            {
                // Floor attachment is switched off before lifting, and unlike delivery it is never
                // switched back on because the object despawns.
                floorAttachable.enabled = false;
            }
            Game.Player.ControlsEnabled = false;
            Vector3 dronePosition = deliverable.transform.position;
            GameObject animation = Utils.duplicate(PickingPrefab, Game.CurrentRoom.transform, true);
            animation.transform.position = dronePosition;
            DronesCamera.transform.position = dronePosition;
            DronesCamera.SetActive(true);
            Transform cargoContainer = GameObject.Find("DroneCargo").transform;
            string animationEvent = null;
            animation.GetComponent<AnimationEventListener>().onEvent = delegate (string e) {
                animationEvent = e;
            };
            while (animationEvent != "pick")
            {
                yield return new WaitForEndOfFrame();
            }
            Collider[] colliders = { };
            animationEvent = null;
            // These null checks let the sequence still finish and clean up if the deliverable was
            // destroyed while waiting for "pick".
            if (deliverable != null)
            {
                deliverable.transform.SetParent(cargoContainer);
                deliverable.Delivering = true;
                colliders = deliverable.transform.GetComponentsInChildren<Collider>();
            }
            // Colliders on the lifted object and its children are disabled so it no longer
            // collides while carried.
            foreach (Collider col in colliders)
            {
                col.enabled = false;
            }
            Game.Audio.PlaySound("scenes/SaltyDesert/drones_lift");
            if (deliverable != null)
            {
                Game.State.SetToken(TokenPrefixStored + deliverable.DeliverableId);
            }
            yield return new WaitForSeconds(0.5f);
            Game.Player.ControlsEnabled = true;
            if (deliverable != null)
            {
                if (!hadStored)
                {
                    Game.Trigger(TriggerPrefixJustStored + deliverable.DeliverableId);
                }
                Game.Trigger(TriggerPrefixStored + deliverable.name);
            }
            while (animationEvent != "done")
            {
                yield return new WaitForEndOfFrame();
            }
            // The picked object is despawned only after "done"; the stored token already records
            // it.
            deliverable?.Despawn();
            DronesCamera?.SetActive(false);
            if (animation != null)
            {
                Destroy(animation.gameObject);
            }
            _active = false;
        }

        /// <summary>
        /// Plays the delivery animation at the player's rotation pivot with no cargo spawned, so no
        /// item or trigger is involved; the container orientation matches free drops.
        /// </summary>
        private IEnumerator DeliverToPlayerCoroutine()
        {
            _active = true;
            Vector3 dronePosition = Game.Player.RotationPivot.TransformPoint(Vector3.zero);
            Game.Player.ControlsEnabled = false;
            GameObject animation = Utils.duplicate(DeliveringPrefab, Game.CurrentRoom.transform, true);
            animation.transform.position = dronePosition;
            DronesCamera.transform.position = dronePosition;
            DronesCamera.SetActive(true);
            Transform cargoContainer = GameObject.Find("DroneCargo").transform;
            cargoContainer.transform.up = (dronePosition - Game.Player.transform.position).normalized;
            Vector3 euler = cargoContainer.transform.localEulerAngles;
            euler.x = 0;
            euler.y = 0;
            cargoContainer.transform.localEulerAngles = euler;
            string animationEvent = null;
            animation.GetComponent<AnimationEventListener>().onEvent = delegate (string e) {
                animationEvent = e;
            };
            while (animationEvent != "drop")
            {
                yield return new WaitForEndOfFrame();
            }
            animationEvent = null;
            yield return new WaitForSeconds(0.5f);
            Game.Player.ControlsEnabled = true;
            while (animationEvent != "done")
            {
                yield return new WaitForEndOfFrame();
            }
            DronesCamera.SetActive(false);
            Destroy(animation.gameObject);
            _active = false;
        }

        private void TaxiDropTo(TaxiPoint point)
        {
            StartCoroutine(TaxiDropCoroutine(point));
        }

        /// <summary>
        /// Two flights joined by a fade. A pickup animation lifts the player's skin in an armchair
        /// while the screen fades to black. The player is then moved to the destination, where a
        /// delivery animation lowers them and the screen fades back in.
        /// </summary>
        private IEnumerator TaxiDropCoroutine(TaxiPoint point)
        {
            Game.Audio.PlaySound("ui/touch_console");
            Debug.Log($"DROP TO {point.Name}");
            _active = true;
            Game.Player.ControlsEnabled = false;
            Transform playerSkin = Game.Player.SkinContainer;
            Vector3 dronePosition = Game.Player.transform.position;
            GameObject animation = Utils.duplicate(PickingPrefab, Game.CurrentRoom.transform, true);
            animation.transform.position = dronePosition;
            DronesCamera.transform.position = dronePosition;
            DronesCamera.SetActive(true);
            Transform cargoContainer = GameObject.Find("DroneCargo").transform;
            // The armchair is a child of the cargo container, so it rides with the container.
            Utils.duplicate(ArmchairPrefab, cargoContainer.transform, true);

            string animationEvent = null;
            animation.GetComponent<AnimationEventListener>().onEvent = delegate (string e) {
                animationEvent = e;
            };
            while (animationEvent != "pick")
            {
                yield return new WaitForEndOfFrame();
            }
            animationEvent = null;
            Game.UI.FadeBlackIn(1f);
            playerSkin.SetParent(cargoContainer);
            Game.Audio.PlaySound("scenes/SaltyDesert/drones_lift");
            while (animationEvent != "done")
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(1f);
            // One second after the lift ends, the skin is moved back under the room and hidden
            // before the pickup animation is destroyed, so it is not left inside that animation's
            // hierarchy.
            playerSkin.SetParent(Game.CurrentRoom.transform);
            playerSkin.gameObject.SetActive(false);
            Debug.Log($"PLAYER SKIN PARENTED TO {playerSkin.transform.parent}");
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Debug.Log($"Destroy {animation.name}");
            animation.gameObject.SetActive(false);
            Destroy(animation.gameObject);
            DronesCamera.SetActive(false);
            // Second phase: the destination's transform position becomes the new drone spot.
            dronePosition = point.Point.transform.position;
            animation = Utils.duplicate(DeliveringPrefab, Game.CurrentRoom.transform, true);
            animation.transform.position = dronePosition;
            DronesCamera.transform.position = dronePosition;
            DronesCamera.SetActive(true);
            // Looked up again because the container now needed belongs to the newly spawned
            // delivery animation.
            cargoContainer = GameObject.Find("DroneCargo").transform;
            Utils.duplicate(ArmchairPrefab, cargoContainer.transform, true);
            Game.UI.FadeBlackOut(1f);
            // The player root is teleported under cover of the fade, while the visible skin rides
            // in the container.
            Game.Player.transform.position = dronePosition;
            Debug.Log($"PLAYER SKIN PARENTED TO {playerSkin.transform.parent}");
            playerSkin.SetParent(cargoContainer);
            playerSkin.transform.localPosition = Vector3.zero;
            playerSkin.gameObject.SetActive(true);
            animation.GetComponent<AnimationEventListener>().onEvent = delegate (string e) {
                animationEvent = e;
            };
            while (animationEvent != "drop")
            {
                yield return new WaitForEndOfFrame();
            }
            animationEvent = null;
            Game.Audio.PlaySound("player/sit_down");
            Game.Camera.Shake(1f, 0.35f, 0.1f);
            // On drop the skin goes back under the player root, with local position and rotation
            // reset to zero.
            playerSkin.SetParent(Game.Player.transform);
            playerSkin.transform.localPosition = Vector3.zero;
            playerSkin.transform.localEulerAngles = Vector3.zero;
            yield return new WaitForEndOfFrame();
            Game.Player.ControlsEnabled = true;
            // "after_taxi" fires once the player has landed and controls are back, before the
            // animation finishes.
            Game.Trigger(TriggerAfterTaxi);
            while (animationEvent != "done")
            {
                yield return new WaitForEndOfFrame();
            }
            Destroy(animation.gameObject);
            DronesCamera.SetActive(false);
            _active = false;
        }

        /// <summary>
        /// One taxi destination: its display name and the transform the player is dropped at.
        /// </summary>
        private class TaxiPoint
        {
            public string Name;
            public Transform Point;
        }
    }
}
