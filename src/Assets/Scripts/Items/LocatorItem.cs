/*
 * Makes an ItemUI act as a locator by replacing its OnUsed handler. Outdoors, using it finds the
 * nearest active radar point in the current room whose name equals PointFilter. It plays a sound,
 * points at that radar point and fires a trigger that depends on whether the point is on screen.
 * With no point found, Conditions decide which message or trigger explains where targets remain.
 * The handler returns true only when a point was found.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [RequireComponent(typeof(ItemUI))]
    public class LocatorItem : MonoBehaviour
    {
        const string TriggerPrefixLocating = "used_locator_";
        const string TriggerPrefixLocated = "located_";
        const string TriggerPostfixNotThisRegion = "_not_this_region";
        [SerializeField] string PointFilter;
        /// <summary>
        /// Checked in order; the first entry whose Token is empty or already held decides the
        /// region.
        /// </summary>
        [SerializeField] List<SceneCondition> Conditions;
        private ItemUI _item;

        [Serializable]
        public class SceneCondition
        {
            public string Token;
            public int RegionID;
        }

        void Awake()
        {
            _item = GetComponent<ItemUI>();
            // Assigned in Awake, so the handler is in place before the item can be used.
            _item.OnUsed = OnUsed;
        }

        private bool OnUsed()
        {
            if (!Game.CurrentRoom.IsOutdoors())
            {
                // in indoors
                IndoorResponse();
                return false;
            }
            // Null entries, radar points with other names and inactive objects are skipped.
            var list = Game.CurrentRoom.RadarPoints.FindAll(x => x != null && x.name == PointFilter && x.gameObject.activeInHierarchy)
                        .ConvertAll(x => x.transform);
            var point = Utils.GetNearest(Game.Player.Controlled.transform.position, list);
            if (point == null)
            {
                int regionID = GetValidRegion();
                // Region 0 stands for the base, and matching it means every target has been
                // located.
                if (regionID == 0)
                {
                    // found all locate in base: region 0
                    Game.UI.Status.Show(T.Fn("fn_locator_allcollected"), UIStatus.StatusType.Warning, true);
                    return false;
                }

                // Pumpkin quest trigger story
                if (PointFilter == "NavikoMachine" && Game.State.HasToken("uploading1") && Game.State.HasToken("storedPump"))
                {
                    Game.Trigger("pump_stored_drones");
                    return false;
                }

                // out in other region, trigger
                FarResponse(regionID);
                return false;
            }
            Game.Audio.PlaySound("ui/blip");
            Game.UI.Pointer.Point(point, 0, 0);
            // On screen it fires "located_" plus the point's name, e.g. "located_Beacon"; off
            // screen it fires "used_locator_" plus the item id.
            if (Game.Camera.IsOnScreen(point.transform.position))
                Game.Trigger(TriggerPrefixLocated + point.name);
            else
                Game.Trigger(TriggerPrefixLocating + _item.Data.id);

            return true;
        }

        int GetValidRegion()
        {
            for (var i = 0; i < Conditions.Count; ++i)
            {
                var c = Conditions[i];
                // With [{Token "a", Region 2}, {Token "", Region 0}], holding "a" returns 2, and
                // otherwise the result is 0. When no entry matches, -1 is returned and passed to
                // FarResponse.
                if (string.IsNullOrEmpty(c.Token) || Game.State.HasToken(c.Token))
                    return c.RegionID;
            }
            return -1;
        }

        void IndoorResponse()
        {
            Game.UI.Status.Show(T.Fn("fn_locator_notoutside"), UIStatus.StatusType.Warning, true);
        }

        void FarResponse(int regionID)
        {
            string region = RoomList.GetRegionName(regionID);
            Game.UI.Status.Show(T.Fn("fn_locator_notarget").Replace("_REGION_", region), UIStatus.StatusType.Warning, true);
            // Also fires PointFilter followed by "_not_this_region".
            Game.Trigger(PointFilter + TriggerPostfixNotThisRegion);
        }
    }
}
