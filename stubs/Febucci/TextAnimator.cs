// Stand-in for Febucci's Text Animator (Febucci.UI): TextAnimatorPlayer's typewriter, which really reveals
// the text one character at a time as frames run (real time), and TextAnimator's global switch.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
	public class TextAnimator : MonoBehaviour
	{
		/// <summary>Stand-in only: whether the text effects are on, as last set by EnableBehaviors.</summary>
		public static bool BehaviorsEnabled { get; private set; } = true;

		public static void EnableBehaviors(bool enabled) => BehaviorsEnabled = enabled;
	}

	/// <summary>Writes into the TMP_Text of its GameObject: the text, and maxVisibleCharacters while typing.</summary>
	public class TextAnimatorPlayer : MonoBehaviour
	{
		[Serializable]
		public class CharacterEvent : UnityEvent<char> { }

		private const float k_NormalWait = 0.03f;
		private const int k_AllVisible = 99999;
		private static readonly List<TextAnimatorPlayer> s_Typing = new List<TextAnimatorPlayer>();

		public bool useTypeWriter = true;
		public float waitLong = 0.6f;
		public float waitMiddle = 0.2f;
		public CharacterEvent onCharacterVisible = new CharacterEvent();
		public UnityEvent onTextShowed = new UnityEvent();

		private float m_Speed = 1f;
		[NonSerialized] private TMP_Text m_Field;
		[NonSerialized] private string m_Visible = "";
		[NonSerialized] private int m_Shown, m_Run;
		[NonSerialized] private float m_Wait;

		static TextAnimatorPlayer() => EngineLoop.s_UpdateHooks.Add(Step);

		/// <summary>Sets the text; with useTypeWriter the typewriter starts from the first character, else all is shown.</summary>
		public void ShowText(string text)
		{
			m_Run++;
			s_Typing.Remove(this);
			m_Field = GetComponent<TMP_Text>();
			if (m_Field != null)
				m_Field.text = text;
			m_Visible = TMP_Text.VisibleText(text);
			m_Wait = 0f;
			Reveal(0);
			if (useTypeWriter)
				s_Typing.Add(this);
			else
				Finish();
		}

		public void StartShowingText()
		{
			if (useTypeWriter && m_Shown < m_Visible.Length && !s_Typing.Contains(this))
				s_Typing.Add(this);
		}

		/// <summary>Divides every wait of the typewriter.</summary>
		public void SetTypewriterSpeed(float value) => m_Speed = Mathf.Max(0.001f, value);

		public void SkipTypewriter()
		{
			if (!s_Typing.Contains(this))
				return;
			m_Run++;
			Finish();
		}

		private static void Step()
		{
			foreach (TextAnimatorPlayer player in s_Typing.ToArray())
			{
				if (!player)
					s_Typing.Remove(player);
				else if (player.isActiveAndEnabled && s_Typing.Contains(player))
					player.Advance(Time.unscaledDeltaTime);
			}
		}

		private void Advance(float dt)
		{
			int run = m_Run;
			m_Wait -= dt;
			while (m_Wait <= 0f && m_Shown < m_Visible.Length)
			{
				char c = m_Visible[m_Shown];
				Reveal(m_Shown + 1);
				onCharacterVisible.Invoke(c);
				if (run != m_Run)
					return;
				m_Wait += WaitAfter(m_Shown - 1) / m_Speed;
			}
			if (m_Shown >= m_Visible.Length)
				Finish();
		}

		/// <summary>Each dot of an ellipsis waits waitMiddle, the end of a sentence waitLong.</summary>
		private float WaitAfter(int i)
		{
			char c = m_Visible[i];
			if (c == '.' && ((i > 0 && m_Visible[i - 1] == '.') || (i + 1 < m_Visible.Length && m_Visible[i + 1] == '.')))
				return waitMiddle;
			return c == '.' || c == '!' || c == '?' ? waitLong : k_NormalWait;
		}

		private void Reveal(int count)
		{
			m_Shown = count;
			if (m_Field != null)
				m_Field.maxVisibleCharacters = count;
		}

		private void Finish()
		{
			s_Typing.Remove(this);
			Reveal(m_Visible.Length);
			if (m_Field != null)
				m_Field.maxVisibleCharacters = k_AllVisible;
			onTextShowed.Invoke();
		}
	}
}
