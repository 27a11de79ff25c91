/*
 * Blinks the color of the attached SpriteRenderer, Image or Text between its starting color and
 * m_ColorOff, and can fade between the two. Without a sync profile, a timer runs an on phase and
 * then an off phase. With a profile, an added AudioSynced component flips the state on each beat.
 * When copyParent is set, the component skips its own cycle and mirrors the parent's last applied
 * color. Awake reads the on color from the first renderer found, checking sprite, then image, then
 * text, and SetColor writes to that same one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin {
	public class LightBlink : MonoBehaviour {

		public float m_TimeOn = 1f;
		public float m_TimeOff = 1f;
		public float m_FadeDuration;
		public Color m_ColorOff = Color.black;

		public bool RandomFlicker;
		public float m_RandomStartDelay = 1f;

		[SerializeField]
		private AudioSyncProfileSO _audioSyncProfile;

		public LightBlink copyParent { get; set; }

		private SpriteRenderer m_Sprite;
		private Image m_Image;
		private Text m_Text;
		private float m_Timer;
		private Color m_ColorOn;
		private Color m_CurrentColor;
		private Color m_TargetColor;
		private float m_LerpTimer;
		private Color m_SetColor;

		public Color currentColor
		{
			get
			{
				return m_SetColor;
			}
		}

		void Awake()
		{
			m_Sprite = GetComponent<SpriteRenderer>();
			m_Image = GetComponent<Image>();
			m_Text = GetComponent<Text>();
			if(m_Sprite != null) {
				m_ColorOn = m_Sprite.color;
			} else if (m_Image != null) {
				m_ColorOn = m_Image.color;
			} else {
				m_ColorOn = m_Text.color;
			}

			Reset();
		}

		private void Start() {
			if(_audioSyncProfile != null) {
				_audioSynced = gameObject.AddComponent<AudioSynced>();
				_audioSynced.SyncProfile = _audioSyncProfile;
				_audioSynced.OnBeatCallback += OnSyncedBeat;
			}
		}

		private void OnSyncedBeat() {
			_audioSyncedOn = !_audioSyncedOn;
		}

		public void Reset()
		{
			m_CurrentColor = m_ColorOn;
			m_TargetColor = m_ColorOn;
			// A negative delay is kept as is, so the first on phase gets longer by that amount:
			// -0.5 gives 0.5 s extra. Otherwise the start is a random point in [0, delay), which
			// shortens the first on phase.
			if(m_RandomStartDelay < 0.0f) {
				m_Timer = m_RandomStartDelay;
			} else {
				m_Timer = UnityEngine.Random.Range(0, m_RandomStartDelay);
			}
			ResetTimers();
		}

		private float currentTimeOn;
		private float currentTimeOff;
		private void ResetTimers() {
			currentTimeOn = m_TimeOn;
			currentTimeOff = m_TimeOff;
			// Each cycle scales the on and off lengths separately by 0.5–1.5, so a 1 s phase lasts
			// between 0.5 and 1.5 s.
			if(RandomFlicker) {
				currentTimeOn *= UnityEngine.Random.Range(0.5f, 1.5f);
				currentTimeOff *= UnityEngine.Random.Range(0.5f, 1.5f);
			}
		}

		private bool _audioSyncedOn = true;
		private AudioSynced _audioSynced;
		void Update()
		{
			// Copy mode applies the parent's color only when it differs, and it returns before any
			// timer or fade runs.
			if(copyParent != null) {
				if(m_SetColor != copyParent.currentColor) {
					SetColor(copyParent.currentColor);
				}
				return;
			}

			Color color = m_ColorOn;

			if(_audioSyncProfile == null) {
				m_Timer += Time.deltaTime;

				// The full cycle is on plus off time. Once the timer passes it, the cycle restarts
				// and the lengths are rolled again.
				if(m_Timer > currentTimeOn + currentTimeOff) {
					m_Timer = 0f;
					ResetTimers();
				}

				color = (m_Timer < currentTimeOn) ? m_ColorOn : m_ColorOff;
			} else {
				color = (_audioSyncedOn) ? m_ColorOn : m_ColorOff;
			}

			// A new target restarts the fade from m_CurrentColor, which is the last color fully
			// reached.
			if(color != m_TargetColor) {
				m_TargetColor = color;
				m_LerpTimer = 0f;
			}

			if(m_CurrentColor != m_TargetColor) {
				// A zero duration jumps to the target in one frame. With 0.5 s at 60 fps, each
				// frame adds about 0.033, so the fade ends after about 30 frames.
				if(m_FadeDuration == 0f) {
					m_LerpTimer = 1f;
				} else {
					m_LerpTimer += Time.deltaTime / m_FadeDuration;
				}

				color = Color.Lerp(m_CurrentColor, m_TargetColor, m_LerpTimer);
				SetColor(color);

				if(m_LerpTimer >= 1f) {
					m_CurrentColor = m_TargetColor;
				}
			}
		}

		void SetColor(Color c)
		{
			m_SetColor = c;
			if (m_Sprite != null) {
				m_Sprite.color = c;
			} else if (m_Image != null) {
				m_Image.color = c;
				// SetAllDirty marks the UI graphic for rebuild so the new color is redrawn.
				m_Image.SetAllDirty();
			} else {
				m_Text.color = c;
				m_Text.SetAllDirty();
			}
		}
	}
}
