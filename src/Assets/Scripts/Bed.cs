/*
 * Handles a bed the player can interact with: it offers to play a dream tape or to sleep until a
 * later period, and it restores the game after a tape ends or after a reload. Interact builds a
 * prompt whose options start either the PlayTape coroutine or the SleepUntil coroutine. Both paths
 * hand off to a scene load and communicate across it only through tokens in Game.State. The static
 * StopDream and LoadWakeupTime read those tokens back to return the player to the saved room and
 * to apply the sleep period or the tape exit trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;

namespace Melnelin
{
    /// <summary>
    /// Serialized to JSON into the dreamState token when a tape starts, and read back by StopDream
    /// to send the player back to where they lay down.
    /// </summary>
    [Serializable]
    public class DreamState
    {
        public string SceneName;
        public string RoomName;
        /// <summary>
        /// Read only by StopDream, as a fallback when CharacterPosition is null and this vector is
        /// non-zero.
        /// </summary>
        [Obsolete]
        public Vector2 position;
        public SaveState.CharacterPosition CharacterPosition;
        /// <summary>
        /// Z euler angle of the player's rotation pivot at the moment the tape was started.
        /// </summary>
        public float angle;
    }

    public class Bed : Interactive
    {
        public GameObject PlayerSleepingSprite;
        public GameObject PlayerTapingSprite;
        public GameObject DreamPlayer;
        public bool PlayTapes;
        public bool DaySleep;
        /// <summary>
        /// When true, Interact returns right after the base call, so this bed shows no menu of its
        /// own.
        /// </summary>
        public bool CustomInteraction { get; set; }
        /// <summary>
        /// Called after the sleep sequence and its closing two-second wait, just before the wake-up
        /// period is stored and the room reloads.
        /// </summary>
        public System.Action OnSleepFinished;

        public const string TokenPlaying = "playing";
        public const string TokenPlayingTape = "playingTape";
        /// <summary>
        /// Holds the id of the tape that just ended, so that LoadWakeupTime can fire "exit_" plus
        /// that id once and then clear it.
        /// </summary>
        const string TokenJustPlayedTape = "justPlayedTape";
        const string TokenDreamState = "dreamState";
        const string TokenSleepUntil = "sleepUntil";
        const string TokenTapesDisabled = "tapesDisabled";
        /// <summary>
        /// Appended to a tape id to form a token that marks that tape as finished.
        /// </summary>
        public const string TokenTapeFinished = "Finished";
        const string TriggerPrefixExitTape = "exit_";
        /// <summary>
        /// If this token is present when sleeping, its value is fired as a trigger in place of the
        /// normal sleep flow.
        /// </summary>
        public const string TokenSleepTrigger = "sleepTrigger";
        public const string TriggerWakeUp = "triggerWakeUp";



        public override void Interact()
        {
            base.Interact();

            if (CustomInteraction)
                return;

            // No menu is offered while a director sequence is running.
            if (Game.Director.IsSequenceRunning)
                return;

            var options = new List<UIMessage.Option>();
            if (PlayTapes && !Game.State.HasToken(TokenTapesDisabled))
            {
                options.Add(new UIMessage.Option { text=T.Fn("fn_bed_playprompt"), action = PlayTapeMenu } );
            }

            var period = Game.Time.currentPeriod;
            // For example, at EVENING canSleep is false, so the only sleep option is to sleep
            // until MORNING. At DAY or MORNING, sleeping until EVENING is offered only if DaySleep
            // is set.
            bool canSleep = period == GameTime.Period.DAY || period == GameTime.Period.MORNING;

            // In space rooms no sleep option is added at all, so only the tape and cancel options
            // can appear.
            if (!Game.CurrentRoom.Space)
            {
                if (canSleep)
                {
                    if (DaySleep)
                        options.Add(new UIMessage.Option { text=T.Fn("fn_camp_sleep_evening"), action = () => SleepUntil(GameTime.Period.EVENING) } );
                }
                else
                {
                    options.Add(new UIMessage.Option { text=T.Fn("fn_camp_sleep_morning"), action = () => SleepUntil(GameTime.Period.MORNING) } );
                }
            }

            // This option has no action, so choosing it just closes the prompt.
            options.Add(new UIMessage.Option { text = T.Fn("fn_camp_nevermind") });

            Game.UI.Message.Show(T.Fn("fn_camp_prompt"), options: options);
        }

        void PlayTapeMenu()
        {
            // The callback receives the chosen inventory item and asks for confirmation before the
            // PlayTape coroutine starts.
            Game.UI.Inventory.Show(T.Fn("fn_bed_select_dreamtape") + ":#dreamtape", item => {
                Debug.Log("Inserted " + item.id);
                var TapeId = item.id;

                Game.Audio.PlaySound("event:/items/cassette/tape_insert");

                var prompt = T.Fn("fn_bed_play_tapename").Replace("_TAPENAME_", item.data.Caption);
                Game.UI.Message.Show(prompt, options: new List<UIMessage.Option> { 
                    new UIMessage.Option { text=T.Fn("fn_bed_playconfirm"), action = () => StartCoroutine(PlayTape(TapeId)) }, 
                    new UIMessage.Option { text = T.Fn("fn_camp_nevermind")}} 
                );
            });
        }

        /// <summary>
        /// Stores the tape id under playingTape and sets a per-tape flag "playing" plus the id.
        /// StopDream reads playingTape to clear both.
        /// </summary>
        public static void SetTokensPlayingTape(string tapeId)
        {
            Game.State.SetToken(TokenPlayingTape, tapeId);
            var tokenName = TokenPlaying + tapeId;
            Game.State.SetToken(tokenName);
        }


        IEnumerator PlayTape(string tapeId) {

            // The return point must be saved before the tape scene loads, because StopDream
            // deserializes it to go back.
            SaveDreamState();
            SetTokensPlayingTape(tapeId);

            DreamPlayer.SetActive(false);
            PlayerTapingSprite.SetActive(true);

            var tapeData = Game.Assets.TapeSceneData.Tapes.Find(x => x.TapeItemId == tapeId);
            Debug.Log("PLAY TAPE " + tapeData.SceneName + " " + tapeData.PortalName);

            Game.Player.SkinTransform.gameObject.SetActive(false);
            Game.Audio.PlaySound("player/shake_clothing");

            // Leaves two seconds for the taping sprite and sound before the tape data is cleared
            // and the remote scene loads.
            yield return new WaitForSeconds(2.0f);

            Game.Director.ClearTapeData(tapeId);

            // Loads the tape's scene at its portal, marked with the TapeLoad purpose.
            Loading.LoadRemote(tapeData.SceneName, tapeData.PortalName, Loading.Purpose.TapeLoad);
        }



        private void SaveDreamState()
        {
            string json = JsonConvert.SerializeObject(new DreamState { 
                SceneName = Game.CurrentRoom.gameObject.scene.name, 
                RoomName = Game.CurrentRoom.name,
                CharacterPosition = Game.Player.GetSavePosition(),
                angle = Game.Player.RotationPivot.eulerAngles.z
            });
            Game.State.SetToken(TokenDreamState, json);
        }
        
        /// <summary>
        /// With bed false, the bedroll trigger is used and "Speeder" is set persistently hidden.
        /// </summary>
        public void SleepUntil(GameTime.Period period, bool sleep = true, bool bed = true)
        {
            StartCoroutine(SleepUntilCoroutine(period, sleep, bed));
        }
        
        private IEnumerator SleepUntilCoroutine(GameTime.Period period, bool sleep, bool bed)
        {
            Game.Player.ControlsEnabled = false;
            
            if (bed)
                Game.Trigger("enter_bed");
            else
            {
                Game.State.SetPersistentHidden("Speeder");
                Game.Trigger("enter_bedroll");
            }

            if (DreamPlayer != null)
            {
                DreamPlayer.SetActive(false);
            }

            PlayerSleepingSprite.SetActive(true);

            Game.Camera.SleepEffect.SetActive(true);

            yield return new WaitForSeconds(8.0f);

            // A custom sleep trigger ends the coroutine here. No wake-up period is stored, the
            // room is not reloaded and OnSleepFinished is not called.
            if (Game.State.HasToken(TokenSleepTrigger))
            {
                Game.Trigger(Game.State.GetToken(TokenSleepTrigger));
                yield break;
            }
            else if (sleep)
                Game.Trigger("chill_start");
            else
                Game.Trigger("sleep_start");

            // Waits one frame at a time until the sequence started by the trigger above has
            // finished.
            while (Game.Director.IsSequenceRunning)
                yield return new WaitForEndOfFrame();
            
            yield return new WaitForSeconds(2.0f);

            OnSleepFinished?.Invoke();

            // The period is stored as its integer value because the room reload discards this
            // coroutine. LoadWakeupTime parses it back after the reload.
            Game.State.SetToken(TokenSleepUntil, ((int)period).ToString());
            Loading.ReloadCurrentRoom();
        }
        
        /// <summary>
        /// Asks for confirmation and fires the "stop_dream" trigger only when confirmed.
        /// </summary>
        public static void StopDreamAsk()
        {
            Game.UI.Message.Show(T.Fn("fn_bed_dream_quitprompt"), options:new List<UIMessage.Option> {
                new UIMessage.Option{ text=T.Fn("fn_bed_dream_quitconfirm"), action = () => Game.Trigger("stop_dream") },
                new UIMessage.Option{ text=T.Fn("fn_bed_dream_quitcancel") },
            });
        }

        /// <summary>
        /// Undoes the tokens set by SetTokensPlayingTape, records the tape as just played and
        /// finished, then loads the saved room. It needs the dreamState token written by
        /// SaveDreamState.
        /// </summary>
        public static void StopDream()
        {
            Game.Player.ControlsEnabled = false;

            var tokenTape = Game.State.GetToken(TokenPlayingTape);
            var tokenName = TokenPlaying + tokenTape;
            Game.State.CutsceneMusic = null;
            Game.State.SetToken(tokenName, null);
            Game.State.SetToken(TokenPlayingTape, null);
            Game.State.SetToken(TokenJustPlayedTape, tokenTape);
            Game.State.SetToken(tokenTape + TokenTapeFinished);

            var state = JsonConvert.DeserializeObject<DreamState>(Game.State.GetToken(TokenDreamState));

            Debug.Log("STOP DREAM " + state.SceneName + " " + state.RoomName);

            SaveState.CharacterPosition characterPos = state.CharacterPosition;
            // Older saves carry only the Vector2, so when CharacterPosition is missing and that
            // vector is non-zero it is converted into a CharacterPosition.
            if (characterPos == null && state.position.magnitude > 0)
            {
                Debug.Log("Loading legacy player position...");
                characterPos = new SaveState.CharacterPosition { X = state.position.x, Y = state.position.y };
                state.position = Vector2.zero;
            }

            Game.State.SetToken(TokenDreamState, null);

            // Returns to the saved scene and room with the TapeUnload purpose, placing the player
            // at the restored position.
            Loading.LoadRemote(state.SceneName, state.RoomName, Loading.Purpose.TapeUnload, characterPos);
        }


        public static void LoadWakeupTime()
        {
            if (Game.State.HasToken(TokenSleepUntil))
            {
                // Reads back the integer written at the end of the sleep coroutine and removes the
                // token, so the jump happens only once.
                var period = (GameTime.Period)int.Parse(Game.State.GetToken(TokenSleepUntil));
                Game.State.RemoveToken(TokenSleepUntil);
                Game.Director.music(null);
                Debug.Log($"Sleep jumped to {period}");
                Game.Time.jumpToPeriod(period);

                // The stored wake-up trigger is queued for the room unless Camp reports this as a
                // wake-up camp.
                if (Game.State.HasToken(TriggerWakeUp) && !Camp.IsWakeUpCamp())
                {
                    Game.RoomList.SetPendingTrigger(Game.State.GetToken(TriggerWakeUp));
                }
            }

            if (Game.State.HasToken(TokenJustPlayedTape))
            {
                var tapeId = Game.State.GetToken(TokenJustPlayedTape);

                Game.Trigger(TriggerPrefixExitTape + tapeId);
                Game.State.SetToken(TokenJustPlayedTape, null);
            }
        }

    }
}
