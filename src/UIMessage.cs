/*
 * Shows dialogue lines in a message box, with an optional speaker name, face and list of choices.
 * Show(string...) strips a leading "NAME: " prefix and resolves the face and display name. It
 * localizes and substitutes the text, applies tag-driven animations, state changes and speed,
 * passes the text to the active TextType and builds one row per option. While Visible, Update
 * polls input each frame and gates it on how long the line has been shown. SetRead then runs the
 * focused option's action or OnRead, and hides the box after a short delay. The list overload
 * chains lines by passing ShowPendingLines as each line's OnRead.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System.Collections;
using System;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;
using DG.Tweening;
using UnityEngine.EventSystems;
using String = System.String;
using UnityEngine.UI;

namespace Melnelin
{
    public class UIMessage : MonoBehaviour
    {
		public TextType TextType;
		public TextType TextTypeFood;
		public TMP_Text CharacterName;
		public GameObject CharacterNameContainer;
		public GameObject Container;
		public Animation WindowPopupAnimation;
		public Animation FaceAnimation;
		public GameObject ClickBlocker;
		public CanvasGroup CanvasGroup;

		public RectTransform OptionsPanel;
		public RectTransform OptionsPanelPop;
		public GameObject OptionsItem;
		public RectTransform OptionsFocus; 

		private string LastCharacterName;
		private TextType CurrentTextType;
		private bool foodTalk;
		private float displayTime;
		private List<string> pendingLines;
		private Action OnRead;
		private Action OnAllRead;		
		private float autoProgressTimer;
		private int _optionFocused;
		private List<Option> _options;
		private bool _hasOptions;
		private float _pressTimeVertical;
		private float _pressTimeVerticalSecondary;
		private TextStrings.Entry _optionsCloseHint;
		
		public bool Visible { get; private set; }
		public bool Read { get; private set; }
		public bool ShownOverMenu { get; set; }    

		//CHARACTER: message
		Regex CharacterNameRE = new Regex(@"^(?:((?:[^ ]{1,50} ?){1,4}): )?(.*)$", RegexOptions.Singleline);
		
		//hi! i'm a face() looking friendo! ^face(Em_surprised) <- this example's face
		Regex FaceTagRE = new Regex(@"^face\((.*)\)$");

		/// <summary>
		/// Matches option text ending in a space, "$", an underscore and exactly three more
		/// characters. Group 1 is the visible text and group 2 the tag key handed to LocalizeLine.
		/// </summary>
		Regex OptionTagRe = new Regex(@"^([^\$]+) \$(_...)$");

		List<GameObject> _optionItems = new List<GameObject>();
		/// <summary>
		/// When true, Cancel focuses the last option and selects it, so that option acts as the
		/// close choice.
		/// </summary>
		bool _lastOptionCloses = true;

		void Awake()
		{
			// OptionsItem is only a template cloned once per option in Show, so the template
			// itself stays hidden.
			OptionsItem.SetActive(false);
		}

		public void Show(List<string> lines, Action onAllRead = null)
		{
			OnAllRead = onAllRead;
			// Copied because ShowPendingLines consumes it with RemoveAt, which leaves the caller's
			// list intact.
			pendingLines = new List<string>(lines);
			ShowPendingLines();
		}

		void ShowPendingLines()
		{
			if (pendingLines.Count > 0)
			{
				string line = pendingLines[0];
				pendingLines.RemoveAt(0);
				// Each line's OnRead re-enters this method, so the next line appears once the
				// previous one is read. OnAllRead fires after the last one, or immediately for an
				// empty list.
				Show(line, null, null, ShowPendingLines);			
			}
			else if (OnAllRead != null)
			{
				OnAllRead();
			}
		}

		bool IsInteractionAllowed()
		{
			return displayTime > 0.2f;
		}

		bool IsOptionsInteractionAllowed()
		{
			return displayTime > 0.8f;
		}

		/// <summary>
		/// Options take precedence over OnRead: DelayedHide calls only one of them.
		/// </summary>
		public void Show(string message, string characterName = null, List<string> tags = null, Action OnRead = null, bool foodTalk = false, List<Option> options = null, bool lastOptionCloses = true)
		{
			GameInput.Instance.eventSystem.SetSelectedGameObject(null);
			this.foodTalk = foodTalk;
			this.OnRead = OnRead;
			// Remembers whether the menu was already open. Update fades the box out only for a
			// menu opened afterwards.
			ShownOverMenu = Game.UI.Menu.Visible;   
			_lastOptionCloses = lastOptionCloses;



			// Food talk neither blocks clicks nor accepts input, because Update's allowInteraction
			// is false for it.
			ClickBlocker.SetActive(!foodTalk);

			CurrentTextType = foodTalk ? TextTypeFood : TextType;
			TextType.Panel.gameObject.SetActive(!foodTalk);
			TextTypeFood.Panel.gameObject.SetActive(foodTalk);

			if (_optionsCloseHint == null)
			{
				_optionsCloseHint = Game.Text.Get("fn_message_optionsclose_hint", TextStrings.Category.Fn, false);
			}

			// wasVisible limits the scale-in tween to the first appearance of the box.
			bool wasVisible = Visible;
			Visible = true;
			displayTime = 0f;
			autoProgressTimer = 0f;

			var characterNameMatch = CharacterNameRE.Match(message);
			if (string.IsNullOrEmpty(characterName))
			{
				characterName = characterNameMatch.Groups[1].Value;
			}

			// The face defaults to the speaker name. A tag such as "face(X)" replaces it with "X".
			string face = characterName;
			if (tags != null)
			{
				if (tags.Exists(x => x.StartsWith("face(")))
				{
					var faceTag = tags.Find(x => x.StartsWith("face("));
					var faceMatch = FaceTagRE.Match(faceTag);
					face = faceMatch.Groups[1].Value;
				}
			}

			// Order matters: localize the bare line first, then apply director replacements and
			// ink variables to the localized text.
			message = characterNameMatch.Groups[2].Value;
			message = Game.TextData.LocalizeLine(message, tags);
			message = Game.Director.ApplyReplacements(message);
			message = Game.Director.ReplaceInkVars(message);
			message = message.Replace("…", "...");

			// Inside the chained OnRead, this also cancels the running DelayedHide at its next
			// yield, so the new line is not hidden 0.1 s later.
			StopAllCoroutines();

			Read = false;
			
			string displayName = characterName;
			// Each rename whose Name prefixes the current name rewrites it. Later entries see the
			// result of earlier ones.
			for (int i = 0; i < Game.IconData.CharacterRenames.Count; i++)
			{
				IconData.CharacterName character = Game.IconData.CharacterRenames[i];
				if (displayName.StartsWith(character.Name))
				{
					displayName = displayName.Replace(character.Name, character.DisplayName);
				}
			}
			// The renamed name is then used as a localization key. When an entry exists, its text
			// becomes the shown name.
			var characterNameEntry = TextData.GetCharacterNameKey(displayName).NaE();
			if (characterNameEntry != null)
			{
				displayName = characterNameEntry.Get();
			}

			Container.SetActive(true);

			// Priority: the food drop clip, then the first tag that names a clip on
			// WindowPopupAnimation, then the popup when no speaker was recorded. Hide clears that
			// record.
			string boxAnimationId = string.Empty;
			if (foodTalk)
			{
				boxAnimationId = "chatFoodTextDrop";
			}
			else if (tags != null && tags.Exists(x => WindowPopupAnimation[x] != null))
			{
				boxAnimationId = tags.Find(x => WindowPopupAnimation[x] != null);
			}
			else if (LastCharacterName != characterName && string.IsNullOrEmpty(LastCharacterName))
			{
				boxAnimationId = "chatTextPopup";
			}
			if (!string.IsNullOrEmpty(boxAnimationId))
			{
				WindowPopupAnimation.Play(boxAnimationId);
			}
			
			if (!wasVisible && !foodTalk)
			{
				// SetUpdate(true) runs the 0.6-to-1 scale independently of Time.timeScale.
				TextType.Panel.transform.DOScale(1f, 0.2f).From(0.6f).SetUpdate(true);
			}

			// Resets to the "normal" pose and samples it, so a previous line's face clip does not
			// leave its pose behind.
			FaceAnimation.Stop();
			FaceAnimation.Play("normal");
			FaceAnimation.Sample();
			
			string faceAnimationId = string.Empty;
			if (tags != null && tags.Exists(x => FaceAnimation[x] != null))
			{
				faceAnimationId = tags.Find(x => FaceAnimation[x] != null);
			}
			if (!string.IsNullOrEmpty(faceAnimationId))
			{
				FaceAnimation.Play(faceAnimationId);
			}

            // Logged before ParseInputs, so the log keeps the text without input markup.
            Game.State.AddLogMessage(displayName, message);
            message = UITooltips.ParseInputs(message, UITooltips.InputColor);

			_hasOptions = options != null && options.Count > 0;
			LastCharacterName = characterName;

			if (tags != null)
			{
				if (tags.Exists(x => x.StartsWith("speed")))
				{
					// A tag like "speed1.5" yields "<speed=1.5>". The invariant culture makes
					// "1.5" parse under any locale, and a malformed number throws.
					float messageSpeed = float.Parse(tags.Find(x => x.StartsWith("speed")).Replace("speed", ""), System.Globalization.CultureInfo.InvariantCulture);
					message = $"<speed={messageSpeed}>{message}";
				} 
			}

			if (tags != null)
			{
				// "loc…" tags are stored as tokens verbatim. A tag like "data_x" records "x".
				foreach (var tag in tags.FindAll(x => x.StartsWith("loc")))
				{
					Game.State.SetToken(tag);
				}
				foreach (var tag in tags.FindAll(x => x.StartsWith("data_")))
				{
					Game.State.AddData(tag.Substring("data_".Length));
				}
			}

			// Adds a "data" tag that is passed on to buildFace.
			if (face == "Tin" && Game.State.HasToken("dataTin"))
			{
				tags ??= new List<string>();
				tags.Add("data");
			}
			
			TextType.CharacterAudio sound = null;

			// The check uses face, not displayName, so a face tag alone can turn on the name bar.
			if (!string.IsNullOrEmpty(face))
			{
				CharacterNameContainer.SetActive(true);
				CharacterName.SetText(displayName);

				// For "Em", the face panel is hidden and the text is prefixed with "<alien>".
				if (face == "Em")
				{
					message = "<alien>" + message;
				}
				if ((tags != null && tags.Contains("noface")) || face == "Em")
				{
					CurrentTextType.FaceContainer.SetActive(false);
				}
				else
				{
					CurrentTextType.FaceContainer.SetActive(true);
					CurrentTextType.CharacterFace.ResetEffects();
					CurrentTextType.CharacterFace.buildFace(face, out sound, tags);
				}
			}
			else
			{
				CharacterNameContainer.SetActive(false);
				CurrentTextType.FaceContainer.SetActive(false);
			}

			CurrentTextType.Show(message, !_hasOptions, sound);

			_options = options;
			if (_hasOptions)
			{

				OptionsPanel.gameObject.SetActive(true);
				var canvas = OptionsPanel.GetComponent<CanvasGroup>();
				canvas.alpha = 0;
				// Fades the options panel from 0 to 1 over 0.3 s after a 0.2 s delay.
				DOTween.To(() => canvas.alpha, a => canvas.alpha = a, 1, 0.3f).SetDelay(0.2f);
				
				foreach (var optionItem in _optionItems)
				{
					optionItem.SetActive(false);
					Destroy(optionItem);
				}
				_optionItems.Clear();
				
				for (int i = 0; i < options.Count; i++)
				{
					var option = Utils.duplicate(OptionsItem,null,false);

					var label = option.GetComponentInChildren<TextMeshProUGUI>();
					string text = options[i].text;
					List<string> tagsList = null;
					var optionTagMatch = OptionTagRe.Match(text); 
					if (optionTagMatch.Success)
					{
						text = optionTagMatch.Groups[1].Value;
						string tagKey = optionTagMatch.Groups[2].Value;
						tagsList = new List<string>();
						tagsList.Add(tagKey);
					}
					text = Game.TextData.LocalizeLine(text, tagsList);
					text = Game.Director.ReplaceInkVars(text);
					text = TextType.GetRichText(text);
					label.SetText(text);

					_optionItems.Add(option);
					
					// Copied per iteration so each hover closure keeps its own row index. Before
					// 0.8 s it only records the index, and Update reveals the focus later.
					int index = i;
					var trigger = option.GetComponentInChildren<EventTrigger>();
					var entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerEnter};
					entry.callback.AddListener((data) => 
					{
						if (IsOptionsInteractionAllowed())
						{
							SetOptionFocused(index, true);
						}
						else
						{
							_optionFocused = index;
						}
					});
					trigger.triggers.Add(entry);
				}

				var size = OptionsPanel.sizeDelta;
				// 30 units per row plus 15, so 3 options give 105. This matches the 30-unit focus
				// offset in SetOptionFocused.
				size.y = options.Count * 30 + 15;
				OptionsPanel.sizeDelta = size;
				
				OptionsPanelPop.DOScale(1f, 0.3f).From(0.4f);
				// Focuses the first row silently. The marker stays hidden until options
				// interaction is allowed.
				SetOptionFocused(0, false);
			}
			else
			{
				OptionsPanel.gameObject.SetActive(false);
			}
		}

		void Update()
		{
			if (!Visible) return;
			
			if (Game.Paused) return;

			// Hidden only when the menu opened after this line was shown.
			float targetAlpha = !ShownOverMenu && Game.UI.Menu.Visible ? 0 : 1;
			if (CanvasGroup.alpha != targetAlpha)
				CanvasGroup.alpha = targetAlpha;
			
			displayTime += Time.deltaTime;
			
			var allowInteraction = !foodTalk && IsInteractionAllowed();
			
			if (_hasOptions)
			{
				if (IsOptionsInteractionAllowed())
				{
				    // tick increments
					   if (GameInput.GetAxisRepeating("UIVertical", true, ref _pressTimeVertical) ||
					       GameInput.GetAxisRepeating("UIVerticalSecondary", true, ref _pressTimeVerticalSecondary))
					   {
						   StepOptionFocused(-1);
					   }

					   if (GameInput.GetAxisRepeating("UIVertical", false, ref _pressTimeVertical) ||
					       GameInput.GetAxisRepeating("UIVerticalSecondary", false, ref _pressTimeVerticalSecondary))
					   {
						   StepOptionFocused(1);
					   }
				}

				if (!GameInput.IsUsingGamepad)
				{
					Game.UI.Cursor.Crosshair = true;
				}

				UpdateOptionsScroll();

				// SetOptionFocused hides the marker before 0.8 s, so it is re-applied once that
				// threshold passes.
				if (IsOptionsInteractionAllowed() && !OptionsFocus.gameObject.activeSelf)
				{
					SetOptionFocused(_optionFocused, false);
				}

				bool isItemSelectable = !Game.UI.Menu.Visible || Game.UI.Menu.ReplayFadeVisible;
				if (isItemSelectable && !Read && IsOptionsInteractionAllowed() && allowInteraction)
				{
					if (_lastOptionCloses)
					{
						Game.UI.Captions.AddControlHint(_optionsCloseHint.Get() + " _INPUT_Cancel_");
						
						if (GameInput.GetButtonDown("Cancel") ||
						    GameInput.GetButtonDown("UI Screen Close"))
						{
							SetOptionFocused(_options.Count - 1);
							SetRead();
						}
					}
	
					if (GameInput.GetButtonDown("Action"))
					{
						Game.Audio.PlayUIClick();
						SetRead();
					}
				}
			}
			else
            {
                // The first Action press completes the typing and the next marks the line read.
                // Debug fast-forward works while held.
                if (allowInteraction && !Game.Settings.GetSettingBool(Settings.Id.TextAutoProgress))
                {
                    if (GameInput.GetButtonDown("Action") || DebugMenu.DEBUG_KEYS && (GameInput.GetButton("Debug Fast Forward") || Input.GetKey(KeyCode.LeftControl)))
                    {
                        if (!CurrentTextType.shownFullText())
                        {
                            CurrentTextType.showFullText();
                        }
                        else
                        {
                            SetRead();
                        }
                    }
                }
            }

			if (allowInteraction && !_hasOptions && Game.Settings.GetSettingBool(Settings.Id.TextAutoProgress))
			{
				// The timer starts only after the full text is shown, so reading takes 1.4 s past
				// that point.
				if (CurrentTextType.shownFullText() || CurrentTextType.IsEmpty)
				{
					autoProgressTimer += Time.deltaTime;
				}
				if (!Read && autoProgressTimer > 1.4f)
				{
					SetRead();
				}
			}
		}

		public void SetRead()
		{
			StartCoroutine(DelayedHide());
		}

		private IEnumerator DelayedHide()
		{
			Read = true;        
			if (_options != null)
			{
				// The selected option's label text is recorded for the director before its action
				// runs.
				Game.Director.SelectedOption = _optionItems[_optionFocused]?.GetComponentInChildren<TextMeshProUGUI>().text;
				_options[_optionFocused].action?.Invoke();
			}
			else if (OnRead != null)
			{
				OnRead();
			}
			// Callbacks run before this wait, so a Show they trigger cancels this coroutine.
			yield return new WaitForSeconds(0.1f);
			Hide();
		}

		private void UpdateOptionsScroll()
		{
			if (GameInput.IsUsingGamepad)
			{
				return;
			}

			float diff = GameInput.GetScroll();
			float limit = 0.5f;

			// Wheel delta 3 gives 1.5, rounded to 2, so the focus steps -2. Delta 1 gives 0.5,
			// which Mathf.RoundToInt rounds to even, so 0 and no move.
			int scroll = -Mathf.RoundToInt(diff*limit);

			if (scroll != 0)
			{
				StepOptionFocused(scroll);
			}
		}

		private void Hide()
		{        
			// Clearing this lets the next Show play the popup clip.
			LastCharacterName = string.Empty;
			Visible = false;
			Container.SetActive(false);
		}

		private void StepOptionFocused(int step)
		{
			_optionFocused += step;
			// Clamped to the row range, so stepping past either end stays on the end row but still
			// ticks.
			_optionFocused = Mathf.Clamp(_optionFocused, 0, _optionItems.Count - 1);
			SetOptionFocused(_optionFocused);
		}

		private void SetOptionFocused(int index, bool playSound = true)
		{
			var focusInteraction = IsOptionsInteractionAllowed();
			_optionFocused = index;

			if (playSound)
			{
				Game.Audio.PlaySound("ui/tick");
			}

			// Index 0 gets the largest offset, e.g. 3 rows put index 0 at 60 and index 2 at 0.
			OptionsFocus.anchoredPosition = Vector2.up * 30 * (_optionItems.Count - 1 - index);
			OptionsFocus.gameObject.SetActive(focusInteraction);

			for (int i = 0; i < _optionItems.Count; i++)
			{
				_optionItems[i].transform.Find("highlight").gameObject.SetActive(i == index & focusInteraction);
			}
		}

		/// <summary>
		/// The text may carry a " $_xxx" tag suffix, which is stripped before display. The action
		/// runs when the option is selected.
		/// </summary>
		public class Option
		{
			public string text;
			public Action action;
		}
    }
}
