/*
 * Plays the tape loading or unloading sequence as a standalone object that persists across scene
 * loads. Play stores the direction in a static flag, spawns the prefab and hands the instance two
 * callbacks. Start picks the clip and the tape case sprite, then subscribes to the clip's
 * animation events. From there the events drive everything: insertion and load start type timed
 * console lines into the left and right panels, load finish sets the static Done flag, and the
 * last event destroys the object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class TapeAnimation : MonoBehaviour
	{
		public TextMeshProUGUI LogLeft;
		public TextMeshProUGUI LogRight;
		public Animation Anim;
		public Image TapeCase;

		public List<Sprite> DreamTapeCases;

		/// <summary>
		/// Static so Play can set it before any instance exists; Start reads it to choose between
		/// the loading and unloading clip.
		/// </summary>
		public static bool Loading;
		/// <summary>
		/// Reset to false by each instance's Start and set to true only when the clip sends
		/// OnTapeLoadFinished.
		/// </summary>
		public static bool Done;
		public AnimationEventListener AnimationEventListener;

		public Action OnTapeRemovedCallback;
		public Action OnTapeInsertedCallback;

		/// <summary>
		/// The callbacks are not run here; they are stored on the new instance and invoked later
		/// from the matching animation events.
		/// </summary>
		public static void Play(bool load, Action onTapeRemoved = null, Action OnTapeInserted = null)
		{
			Loading = load;
			var obj = Instantiate(Game.TapeLoadingAnimationPrefab);

			obj.GetComponent<TapeAnimation>().OnTapeRemovedCallback = onTapeRemoved;
			obj.GetComponent<TapeAnimation>().OnTapeInsertedCallback = OnTapeInserted;
			// Keeps the sequence alive through scene loads; only OnAnimationDone removes it.
			DontDestroyOnLoad(obj);
		}

		private void Start()
		{
			Debug.Log("TAPE anim STARTED");
			Done = false;
			gameObject.SetActive(true);
			Anim.Play(Loading ? "tapeLoading" : "tapeUnloading");
			LogLeft.text = string.Empty;
			LogRight.text = string.Empty;
			AnimationEventListener.onEvent += OnEvent;

			// A case sprite is chosen only when a state exists and the playingTape token is set.
			// For example, token "x" looks up "x_case", preferring the localized sprite and
			// otherwise the DreamTapeCases entry with that name. If neither is found, the prefab's
			// sprite stays.
			if (Game.State != null)
			{
				var playingTape = Game.State.GetToken("playingTape");
				if (!string.IsNullOrEmpty(playingTape))
				{
					var caseName = playingTape + "_case";

					var localized = TextStrings.Instance.GetTapeCase(caseName);
					var dreamCase = localized ?? DreamTapeCases.Find(x => x.name == caseName);

					if (dreamCase != null)
					{
						TapeCase.sprite = dreamCase;
					}
				}
			}
		}

		/// <summary>
		/// Sets the global time scale every frame while this object exists: 1 normally, or 10 while
		/// left Control is held with debug keys enabled.
		/// </summary>
		private void Update()
		{
			var timeScale = 1f;
			if (DebugMenu.DEBUG_KEYS)
			{
				if (Input.GetKey(KeyCode.LeftControl))
				{
					timeScale *= 10f;
				}
			}
			Time.timeScale = timeScale;
		}

		private void OnEvent(string e)
		{
			// Event names must match the strings the clip's events send, and unknown names are
			// ignored. On insertion the external callback runs before the log starts.
			switch (e)
			{
				case "OnTapeInserted":
					OnTapeInsertedCallback?.Invoke();
					OnTapeInserted();
					break;
				case "OnTapeRemoved":
					OnTapeRemovedCallback?.Invoke();
					break;
				case "OnLoadStarted":
					OnLoadStarted();
					break;
				case "OnTapeLoadFinished":
					OnTapeLoadFinished();
					break;
				case "OnAnimationDone":
					OnAnimationDone();
					break;
			}
		}

		class ConsoleMessage
		{
			public string Text;
			public float Delay;

			public ConsoleMessage(string text, float delay = 0)
			{
				this.Text = text;
				this.Delay = delay;
			}
		}

		/// <summary>
		/// Declared async void so the event handler returns at once while lines keep appending in
		/// the background.
		/// </summary>
		private async void OnTapeInserted()
		{
			await OutputLog(this.LogLeft, new List<ConsoleMessage>
			{
				new(T.UI("ui_load_tape_inserted"), 2f),
				new(T.UI("ui_load_checking_header_bytes"), 1f),
				new("05 68 98 78 98", 0.05f),
				new("45 45 45 11 48", 0.01f),
				new("47 18 78 15 89", 0.05f),
				new("18 15 32 45 68", 0.01f),
				new(T.UI("ui_load_header_valid"), 0.5f),
				new(T.UI("ui_load_content_block_checkup"), 1f),
				new("64 43 02 57 23", 0.05f),
				new("23 10 61 47 34", 0.01f),
				new("68 25 92 55 24", 0.05f),
				new("49 23 44 96 19", 0.1f),
				new("54 68 97 21 58", 0.01f),
				new("23 30 43 22 91", 0.01f),
				new("76 08 85 67 32", 0.01f),
				new("45 90 10 75 04", 0.11f),
				new("34 35 99 22 22", 0.02f),
				new("02 06 44 66 28", 0.05f),
				new(T.UI("ui_load_chk_bootloader"), 0.3f),
				new(T.UI("ui_load_btldr_available"), 0.1f),
				new(T.UI("ui_load_btldr"), 0.1f),
				new(T.UI("ui_load_loading_btldr"), 0.1f),
				new("...", 0.2f),
				new("37 52 28 74 49", 0.02f),
				new("03 86 13 00 56", 0.15f),
				new("54 45 17 09 23", 0.02f),
				new("71 20 54 09 70", 0.02f),
				new("76 11 93 95 02", 0.01f),
				new("17 66 37 25 27", 0.02f),
				new("27 61 41 86 41", 0.05f),
				new(T.UI(""), 0.6f),
				new(T.UI("ui_load_calc_mem_stack"), 0.1f),
				new(T.UI("ui_load_init_syn_anl"), 0.1f),
				new(T.UI("ui_load_init_aux_syn_anl"), 0.01f),
				new(T.UI("ui_load_sym_pat_sens"), 0.1f),
				new(T.UI("ui_load_rem_bank_1"), 0.1f),
				new(T.UI("ui_load_rem_bank_2"), 0.01f),
				new(T.UI("ui_load_rem_bank_3"), 0.05f),
				new(T.UI("ui_load_rem_bank_4"), 0.1f),
				new(T.UI("ui_load_rem_bank_5"), 0.1f),
				new(T.UI("ui_load_map_neur_paths"), 0.5f),
				new(T.UI("ui_load_mapped"), 0.5f),
				new(T.UI("ui_load_grid_ind"), 0.5f),
				new(T.UI(""), 0.1f),
				new(T.UI("ui_load_brst_load"), 0.1f),
			});
		}

		private async void OnLoadStarted()
		{
			// The three blocks are typed in order on the right panel, each starting only after the
			// previous one has finished. The middle block goes through Shuffle before output.
			await OutputLog(this.LogRight, new List<ConsoleMessage>
			{
				new(T.UI("ui_load_init_sym_packet"), 1f),
				new(T.UI("ui_load_neur_scheme"), 0.1f),
				new("FFt2ZxE9e3", 0.05f),
				new("b6x1WO6ZE5", 0.15f),
				new("FlhwzlBhyz", 0.05f),
				new("FBADomtqx4", 0.01f),
				new("SVcdXo3CC5", 0.01f),
				new("JUQJNAdQgV", 0.05f),
				new(T.UI("ui_load_tens_graph_upd"), 0.05f),
				new(T.UI("ui_load_anx_ind_init"), 0.05f),
				new(T.UI("ui_load_sym_rep_chk_pass"), 0.5f),
				new(T.UI("ui_load_loading_concepts"), 0.5f),
			});
			await OutputLog(this.LogRight, new List<ConsoleMessage>
			{
				new(T.UI("ui_load_small_fluffy"), 0.02f),
				new(T.UI("ui_load_uncertain_out"), 0.02f),
				new(T.UI("ui_load_thing_forget"), 0.02f),
				new(T.UI("ui_load_getdone"), 0.02f),
				new(T.UI("ui_load_whyme"), 0.02f),
				new(T.UI("ui_load_hopes"), 0.02f),
				new(T.UI("ui_load_thinghappy"), 0.02f),
				new(T.UI("ui_load_notagain"), 0.02f),
				new(T.UI("ui_load_leftalone"), 0.02f),
				new(T.UI("ui_load_muchadore"), 0.02f),
			}.Shuffle());
			await OutputLog(this.LogRight, new List<ConsoleMessage>
			{
				new(T.UI("ui_load_conc_load_hash"), 0.1f),
				new(T.UI("ui_load_sort_dream_beats"), 0.3f),
				new(T.UI("ui_load_done"), 0.3f),
				new(T.UI(""), 0.3f),
				new(T.UI("ui_load_dream_starting"), 0.3f),
				new("3", 1f),
				new("2", 1f),
				new("1", 1f),
				new(T.UI("ui_load_happy_dreaming"), 1f),
			});
		}

		/// <summary>
		/// Appends each line after a newline, so the log opens with an empty row after Start
		/// cleared it. It then waits that line's Delay in milliseconds, for example 0.05 s becomes
		/// 50 ms. Task.Delay counts real time, so Time.timeScale does not change these waits.
		/// </summary>
		private async Task OutputLog(TextMeshProUGUI field, List<ConsoleMessage> messages)
		{
			foreach (var m in messages)
			{
				field.text += "\n" + m.Text;
				await Task.Delay((int)(m.Delay * 1000));
			}
		}

		private void OnTapeLoadFinished()
		{
			Done = true;
		}

		/// <summary>
		/// Triggered by the clip's final event. Deactivating first hides the object in this frame,
		/// since Destroy only takes effect at the end of the frame.
		/// </summary>
		private void OnAnimationDone()
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
}
