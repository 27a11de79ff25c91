/*
 * Runs the camping feature: static methods check whether camping is allowed, let the player pick a
 * spot and instantiate the camp prefab, while each camp instance wires its bedroll into a sleep
 * menu. Finishing sleep stores the camp position as JSON in the campSleep state token. LoadCamp
 * reads that token back to rebuild the camp, and the new instance's Start sees the token and plays
 * the wake-up sequence instead of the camp_start trigger. Wake-up rotates through a shared list of
 * encounter prefabs, keeping the next index in another state token so successive wake-ups cycle
 * through them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
	public class Camp: MonoBehaviour {
		public const string TokenCamping = "camping";
		private const string TokenCampSleep = "campSleep";
		private const string TokenCampDisabled = "campDisabled";
		private const string TokenCampEncounter = "campEncounter";
		private const string TokenEncountersOff = "campEncountersOff";
		public static string TokenPackUpCamp = "packUpCamp";
		public const float CampRadius = 7f;

		/// <summary>
		/// True while the campSleep token exists, which lasts from the end of sleep until two
		/// seconds into WakeUp.
		/// </summary>
		public static bool IsWakeUpCamp() {
			return Game.State.HasToken(TokenCampSleep);
		}

		public Bed Bedroll;
		public List<Transform> EncounterPoints;

		/// <summary>
		/// Marks the player as camping and registers this instance as the player's current camp;
		/// the bedroll's own interaction is replaced by the menu in onBedrollInteract.
		/// </summary>
		void Start() {
			Game.State.SetToken(TokenCamping);
			Bedroll.OnInteractCallback = onBedrollInteract;
			Bedroll.CustomInteraction = true;

			if (!IsWakeUpCamp()) Game.Trigger("camp_start");
			else StartCoroutine(WakeUp());
			Bedroll.OnSleepFinished = OnSleepFinished;

			Game.Player.CurrentCamp = this;
		}

		/// <summary>
		/// Offers one sleep option chosen by period: from morning or day sleep ends at evening,
		/// from evening or night it ends at morning; pack up and an option with no action are
		/// always added.
		/// </summary>
		void onBedrollInteract() {
			var options = new List<UIMessage.Option>();

			switch (Game.Time.currentPeriod) {
				case GameTime.Period.MORNING:
				case GameTime.Period.DAY:
					options.Add(new UIMessage.Option {
						text = T.Fn("fn_camp_sleep_evening"),
						action = () => Bedroll.SleepUntil(GameTime.Period.EVENING)
					});
					break;
				case GameTime.Period.EVENING:
				case GameTime.Period.NIGHT:
					options.Add(new UIMessage.Option {
						text = T.Fn("fn_camp_sleep_morning"),
						action = () => Bedroll.SleepUntil(GameTime.Period.MORNING)
					});
					break;
			}

			options.Add(new UIMessage.Option {
				text = T.Fn("fn_camp_packup"),
				action = () => Game.Player.PackUpCamp()
			});

			options.Add(new UIMessage.Option {
				text = T.Fn("fn_camp_nevermind")
			});

			Game.UI.Message.Show(T.Fn("fn_camp_prompt"), options: options);
		}

		/// <summary>
		/// Saves the camp's x and y as strings under the keys LoadCamp parses, so both sides must
		/// use the same key names.
		/// </summary>
		void OnSleepFinished() {
			SaveState.Dict dict = new SaveState.Dict {
				{ "x", transform.position.x.ToString() },
				{ "y", transform.position.y.ToString() }
			};

			Game.State.SetToken(TokenCampSleep, Utils.DictToJson(dict));
		}

		IEnumerator WakeUp() {
			Game.Player.ControlsEnabled = false;
			Game.State.ClearTokens("strangerGone");

			// Encounters are skipped when the room has no grid or the encountersOff token is set,
			// and the rotation index is then left unchanged.
			if (Game.CurrentRoom.Grid != null && !Game.State.HasToken(TokenEncountersOff)) {
				List<GameObject> objs = Game.IconData.CampEncounters;
				int index = 0;
				if (Game.State.HasToken(TokenCampEncounter))
					index = int.Parse(Game.State.GetToken(TokenCampEncounter));

				// Round-robin pick: with 3 encounter prefabs and a stored index of 4, 4 % 3 = 1
				// spawns the second prefab and stores 2 for next time.
				index = index % objs.Count;
				GameObject obj = objs[index];
				index = (index + 1) % objs.Count;
				Game.State.SetToken(TokenCampEncounter, index.ToString());
				SpawnEncounter(obj, Utils.randomItem(EncounterPoints));
			}

			Debug.Log("WAKE UP!");
			Game.Audio.PlaySound("player/suit_off");
			yield return new WaitForSeconds(2);
			// The token is cleared only after the delay, so IsWakeUpCamp stays true during it.
			Game.State.RemoveToken(TokenCampSleep);
			Game.Trigger("camp_wakeup");
			while (Game.Director.IsSequenceRunning) yield return new WaitForEndOfFrame();
			// Runs only after any sequence started by camp_wakeup has ended, so a wake-up trigger
			// stored in state never overlaps it; controls come back after that.
			if (Game.State.HasToken("triggerWakeUp")) {
				Game.Trigger(Game.State.GetToken("triggerWakeUp"));
			}

			Game.Player.ControlsEnabled = true;
		}

		/// <summary>
		/// Parents the copy under the chosen point and zeroes its local position and rotation so it
		/// sits exactly on the point.
		/// </summary>
		void SpawnEncounter(GameObject prefab, Transform point) {
			GameObject obj = Utils.duplicate(prefab, point);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localEulerAngles = Vector3.zero;
			Debug.Log($"{name} SPAWN ENC {prefab}");
		}

		/// <summary>
		/// Refuses to camp in space, while the player is on a floor, or while camping is disabled,
		/// firing a matching trigger for each case; otherwise opens the area selector with the camp
		/// radius, and the chosen position flows into CreateCamp.
		/// </summary>
		public static void TryCamp() {
			GameTime.Period period = Game.Time.currentPeriod;
			if (Game.CurrentRoom.Space) {
				Game.Trigger("camp_in_space");
				return;
			}

			if (Game.Player.CurrentFloor != null) {
				Game.Trigger("camp_inside");
				return;
			}

			if (Game.State.HasToken(TokenCampDisabled)) {
				Game.Trigger("camp_disabled");
				return;
			}

			Game.UI.AreaSelector.ShowSelectable(AreaSelector.Purpose.Camp, CampRadius, null,
				(Vector3 areaPosition) => { CreateCamp(areaPosition); }, null, CampRadius * 2);
		}

		static void CreateCamp(Vector3 campPosition) {
			Debug.Log("CREATING CAMP!");
			Game.Player.ControlsEnabled = false;
			Game.Player.Teleport(campPosition);
			// The camp is built and controls returned only when the fade callback runs, so the
			// spawn happens after the fade rather than immediately.
			Game.UI.FadeBlackInOut(1, 2, fadeDone: () => {
				Game.Player.ControlsEnabled = true;
				createCampInstance(campPosition);
			});
		}

		public static void LoadCamp() {
			SaveState.Dict dict = Utils.JsonToDict(Game.State.GetToken(TokenCampSleep));
			Vector2 pos = new Vector2(Game.FloatParse(dict["x"]), Game.FloatParse(dict["y"]));
			createCampInstance(pos);
			Game.Player.Teleport(pos);
		}

		/// <summary>
		/// The Vector2 parameter drops any z, so the instance is always placed at z = 0.
		/// </summary>
		static void createCampInstance(Vector2 position) {
			Debug.Log("CAMP BUILT!");
			GameObject obj = Object.Instantiate(Game.Assets.m_Camp);
			obj.transform.position = position;
		}

		private void OnDrawGizmos() {
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, CampRadius);
		}
	}
}
