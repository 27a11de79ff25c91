/*
 * Sends named custom events to Unity Analytics with the current play time and in-game time
 * attached. A static switch can turn sending off for every instance. Any failure is only logged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


using Ink.Runtime;
using System;
using Cinemachine;

namespace Melnelin
{
    public class Analytics : MonoBehaviour
    {
        public static bool Enabled = true;
        enum Event { 
            RoomEntered,
            QuestStarted,
            Interacted,
            TaskAdded,
            TaskCompleted
        }

        public void OnRoomEntered()
        {
        }

        public void QuestStarted()
        {
        }

        public void Interacted(string interactedName)
        {
        }

        public void TaskUpdated(string task, bool added)
        {
        }

        public void SendEvent(string eventName)
        {
            // Enabled is static, so turning it off silences every instance before any parameters
            // are built.
            if (!Enabled) {
                return;
            }
            // Reading the game state or the analytics call may throw; the exception is logged and
            // not rethrown, so callers keep running.
            try
            {
                var eventParams = new Dictionary<string, object>()
                {
                    {"PlayTime", Game.State.Playtime},
                    {"GameTime", Game.State.Time},
                };
                UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventParams);
                Debug.Log("Analytics event sent: " + eventName);
            }
            catch (System.Exception ex)
            {
                Debug.Log("Analytics event not sent: " + ex);
            }
        }
    }
}
