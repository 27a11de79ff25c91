/*
 * Shows a message in a TextMeshPro field through Text Animator, with typewriter typing, per-letter
 * sound, a "more" indicator and scrollbar scrolling. Show converts markup with GetRichText
 * (pronoun choice and colored keywords), applies the speed, animation and typewriter settings, and
 * starts typing. The player's onTextShowed event, or showFullText, clears the typing flag that
 * shownFullText reports. Update then keeps the indicator and scrollbar in step every frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using DG.Tweening;
using Febucci.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class TextType : MonoBehaviour
	{
		public TMPro.TMP_Text m_TMTextField;
		[SerializeField] private TextAnimatorPlayer _textAnimatorPlayer;
		[SerializeField] private Scrollbar Scrollbar;
		public GameObject m_More;
		public FaceBuilder CharacterFace;
		public GameObject FaceContainer;
		public GameObject Panel;
		public bool TypeOnStart;
		public bool HideMoreOnAutoProgress;
		/// <summary>
		/// Voice values for the current message; when null, only the random pitch is sent with each
		/// letter sound.
		/// </summary>
		private CharacterAudio _currentAudio;

		/// <summary>
		/// Passed to Text Animator in CheckInit as its long and middle waits.
		/// </summary>
		private readonly float SentencePauseDuration = 0.4f;
		private readonly float EllipsisPauseDurationPerDot = 0.2f;

		[Serializable]
		public class CharacterAudio
		{
			[Range(0, 1)] public float Quack;
			[Range(0, 1)] public float Pitch = 0.5f;
		}

		[SerializeField] private float ScrollSpeed = 0.5f;

		private bool _typing;
		/// <summary>
		/// Built once in the static constructor and shared by all instances.
		/// </summary>
		private static Regex PronounRE;

		private string m_Text;
		private bool _hasMore;
		private bool _inited;

		private void Start()
		{
			this.CheckInit();

			if (this.TypeOnStart)
			{
				var text = m_TMTextField.text;
				this.Show(text);
			}
		}

		/// <summary>
		/// Called from both Start and Show because Show can run before Start; the flag stops the
		/// listeners from being added twice. Falls back to a child TextAnimatorPlayer when none is
		/// assigned.
		/// </summary>
		private void CheckInit()
		{
			if (_inited)
			{
				return;
			}

			_inited = true;
			if (_textAnimatorPlayer == null)
			{
				_textAnimatorPlayer = GetComponentInChildren<TextAnimatorPlayer>();
			}
			_textAnimatorPlayer.onCharacterVisible.AddListener(this.OnCharacterTyped);
			_textAnimatorPlayer.onTextShowed.AddListener(this.OnTextShowed);
			_textAnimatorPlayer.waitLong = this.SentencePauseDuration;
			_textAnimatorPlayer.waitMiddle = this.EllipsisPauseDurationPerDot;
		}

		public void Show(string message, bool hasMore = true, CharacterAudio audio = null)
		{
			_currentAudio = audio;
			if (m_More)
			{
				m_More.SetActive(false);
			}

			_hasMore = hasMore;

			var richtext = GetRichText(message);
			// Runs after GetRichText, so a literal "/n" in the source becomes a line break on
			// screen.
			richtext = richtext.Replace("/n", "\n");

			// Keeps the unconverted message, which IsEmpty checks.
			m_Text = message;

			_typing = true;

			var speed = 1f;
			// Setting values 0 to 4 map to speeds 0.1, 0.5, 1, 2 and 5; any other value keeps 1.
			switch (Game.Settings.GetSettingInt(Settings.Id.TextSpeed))
			{
				case 0:
					speed = 0.1f;
					break;
				case 1:
					speed = 0.5f;
					break;
				case 2:
					speed = 1f;
					break;
				case 3:
					speed = 2f;
					break;
				case 4:
					speed = 5f;
					break;
			}

			this.CheckInit();
			TextAnimator.EnableBehaviors(Game.Settings.GetSettingBool(Settings.Id.TextAnimations));

			var typeWriter = Game.Settings.GetSettingBool(Settings.Id.TypewriterEffect);
			_textAnimatorPlayer.useTypeWriter = typeWriter;
			// With the typewriter off, one letter sound is played up front.
			if (!typeWriter)
			{
				this.OnCharacterTyped('A');
			}
			// An exception from ShowText is only logged, and typing is still started below.
			try
			{
				_textAnimatorPlayer.ShowText(richtext);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Text Animator error: " + e.Message);
			}

			_textAnimatorPlayer.StartShowingText();
			_textAnimatorPlayer.SetTypewriterSpeed(speed);
			if (Scrollbar != null)
			{
				Scrollbar.value = 1f;
			}
		}

		class NamedColor
		{
			public string color;
			public string name;
		}

		private static List<NamedColor> Colors = new()
		{
			new NamedColor { name = "yellow", color = "#ff9900ff" },
			new NamedColor { name = "teal", color = "#008080ff" },
			new NamedColor { name = "magenta", color = "#ff00ffff"}
		};

		static TextType()
		{
			// Matches s/a/b/c/ with three slash-free options, and RegexReplacePronoun keeps one of
			// them.
			PronounRE = new Regex("s\\/([^\\/]+)\\/([^\\/]+)\\/([^\\/]+)\\/");
		}

		/// <summary>
		/// Steps run in order: strip every "()", resolve pronoun forms, then color *…* spans. For
		/// example, "*teal:key*" becomes &lt;color=#008080ff&gt;key&lt;/color&gt;, and "*key*"
		/// defaults to yellow, #ff9900ff.
		/// </summary>
		public static string GetRichText(string message)
		{
			var colorRe = new Regex(@"\*(([a-z]+):)?([^*]+)\*");
			message = Regex.Replace(message, @"\(\)", string.Empty);
			message = PronounRE.Replace(message, new MatchEvaluator(RegexReplacePronoun));
			message = colorRe.Replace(message, new MatchEvaluator(RegexReplaceColor));
			return message;
		}

		public static string GetTierColor(int tier)
		{
			var color = Game.Assets.TierTagColors[tier];
			return "#" + ColorUtility.ToHtmlStringRGBA(color);
		}

		/// <summary>
		/// Group 2 is the optional lowercase color prefix and group 3 is the text. A name not in
		/// Colors is passed through as written. If the text equals a data tag without its first
		/// character, ignoring case, that tag's tier color replaces the chosen color.
		/// </summary>
		private static string RegexReplaceColor(Match m)
		{
			var color = m.Groups[2].Value;
			if (string.IsNullOrEmpty(color))
			{
				color = "yellow";
			}

			var namedColor = Colors.Find(x => x.name == color);
			if (namedColor != null)
			{
				color = namedColor.color;
			}

			var s = m.Groups[3].Value;
			var fixtag = Game.Data.Data.Tags.Find(x => x.tag.Substring(1).Equals(s, StringComparison.InvariantCultureIgnoreCase));
			if (fixtag != null)
			{
				color = TextType.GetTierColor(fixtag.tier);
			}

			return $"<color={color}>{s}</color>";
		}

		private static string RegexReplacePronoun(Match m)
		{
			// The setting's numeric value picks the capture group: 0 gives the first option, 1 the
			// second and 2 the third.
			var idx = (int)Game.Settings.Pronoun;
			return m.Groups[idx + 1].Value;
		}

		/// <summary>
		/// Plays the letter sound with a random Pitch from 0 to 1, adding the character voice
		/// values only when audio was passed to Show.
		/// </summary>
		private void OnCharacterTyped(char c)
		{
			Dictionary<string, float> parameters = new Dictionary<string, float>
			{
				{ "Pitch", 0.5f }
			};
			if (_currentAudio != null)
			{
				parameters.Add("CharacterPitch", _currentAudio.Pitch);
				parameters.Add("CharacterQuack", _currentAudio.Quack);
			}
			parameters["Pitch"] = UnityEngine.Random.value;
			Game.Audio.PlaySound("ui/letterSound", parameters);
		}

		public bool shownFullText()
		{
			return !_typing;
		}

		public bool IsEmpty => string.IsNullOrEmpty(m_Text);

		private void OnTextShowed()
		{
			this._typing = false;
		}

		/// <summary>
		/// Jumps to the end of typing and shows the indicator at once, without waiting for
		/// onTextShowed.
		/// </summary>
		public void showFullText()
		{

			this._textAnimatorPlayer.SkipTypewriter();

			_typing = false;
			if (m_More && AllowMore && _hasMore)
			{
				m_More.SetActive(true);
			}
		}

		/// <summary>
		/// False only when this instance hides the indicator on auto progress and that setting is
		/// on.
		/// </summary>
		private bool AllowMore => !HideMoreOnAutoProgress || !Game.Settings.GetSettingBool(Settings.Id.TextAutoProgress);

		private void Update()
		{
			if (m_More && AllowMore)
			{
				m_More.gameObject.SetActive((shownFullText() && _hasMore));
			}

			// The step scales with scroll input, ScrollSpeed, frame time and the handle size, then
			// the result is clamped to 0..1. For example, input 1, speed 0.5, a 0.02 s frame and
			// size 0.5 add 0.005.
			if (this.Scrollbar != null && this.Scrollbar.gameObject.activeSelf && m_TMTextField.gameObject.activeInHierarchy)
			{
				Game.UI.Captions.AddControlHint(T.UI("ui_scroll", "UI Scroll", ref HintScroll));
				var scrollValue = GameInput.GetScroll() * ScrollSpeed * Time.deltaTime;
				var scrollnow = Scrollbar.value + (scrollValue * Scrollbar.size);
				Scrollbar.value = Mathf.Clamp01(scrollnow);
			}
		}

		/// <summary>
		/// Cache passed by ref to T.UI for the scroll hint text.
		/// </summary>
		private TextStrings.CachedText HintScroll;
	}
}
