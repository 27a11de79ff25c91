/*
 * Drives time-of-day visuals from game hours, or from FixedHours when that is zero or more: an
 * ambient grey overlay that follows the camera, sun azimuth and zenith, shadow color and color
 * grading. Update restarts a 15-second transition whenever the period changes; for its first 7
 * seconds the period's transition grade is used, then its regular grade, and the grading effect is
 * called only when the selected grade changes. The first Update after enabling snaps everything to
 * its final state through FinishTransition.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Melnelin {
	public class Daylight: MonoBehaviour {
		public ColorGradeConfig[] m_PeriodColors;
		public ColorGradeConfig[] m_TransitionColors;

		public Transform SunAzimuthContainer;
		public Transform SunZenithContainer;


		public SpriteRenderer m_Lighting;

		public AnimationCurve SunZenithCurve;
		public AnimationCurve AmbientIntensityCurve;
		public Gradient ShadowColorCurve;

		public ColorGradeConfig CurrentColorGrade;

		public GameTime.Period CurrentPeriod;

		[SerializeField]
		float FixedHours = -1;

		public float TransitionProgress = 1;
		public Color AmbientColor = Color.white;

		private ShadowCameraPostprocess _ShadowFilter;


		[SerializeField]
		private ColorGradeConfig FixedColorGrade;

		private const float TransitionDuration = 15;
		private const float TransitionToDuration = 4;
		private const float TransitionPeriodDuration = 8;

		bool _inited;

		void Start() {
			_ShadowFilter = Game.Camera.ShadowsCamera.GetComponent<ShadowCameraPostprocess>();
		}

		/// <summary>
		/// Converts progress into seconds: progress 0.5 is 7.5 s, past the 7 s switch to the
		/// regular period grade.
		/// </summary>
		float TransitionTimer {
			get { return TransitionProgress * TransitionDuration; }
		}

		private void OnEnable() {
			_inited = false;
		}

		void Update() {
			GameTime.Period period = Game.Time.currentPeriod;
			if (FixedHours >= 0) {
				period = Game.Time.GetPeriodFromTime(FixedHours);
			}
			if (CurrentPeriod != period) {
				TransitionProgress = 0;
			}

			CurrentPeriod = period;

			if (TransitionProgress < 1) {
				// Advances by deltaTime / 15 per frame, so progress reaches 1 after 15 seconds.
				TransitionProgress = Mathf.MoveTowards(TransitionProgress, 1, Time.deltaTime / TransitionDuration);
				if (TransitionProgress == 1) {
					FinishTransition();
				}
			}

			UpdateAmbientColor();
			UpdateColorGrading();
			UpdateSunAzimuth();
			UpdateShadowColor();

			if (!_inited) {
				_inited = true;
				FinishTransition();
			}
		}

		public void FinishTransition() {
			CurrentPeriod = FixedHours >= 0 ? Game.Time.GetPeriodFromTime(FixedHours) : Game.Time.currentPeriod;
			TransitionProgress = 1;
			UpdateAmbientColor();
			UpdateColorGrading();
			UpdateSunAzimuth();
			UpdateShadowColor();
			Game.Camera.ColorGradingEffect.FinishTransition();
		}

		void UpdateAmbientColor() {
			AmbientColor = getAmbient();

			// In space the overlay is pure white whatever the hour.
			if (Game.CurrentRoom.Space) {
				AmbientColor = Color.white;
			}

			m_Lighting.gameObject.SetActive(true);
			m_Lighting.color = AmbientColor;
			m_Lighting.transform.position = new Vector3(Game.Camera.SceneCamera.transform.position.x, Game.Camera.SceneCamera.transform.position.y, m_Lighting.transform.position.z);
		}

		void UpdateColorGrading() {
			ColorGradeConfig grade = null;
			ColorGradingEffect gradingEffect = Game.Camera.ColorGradingEffect;
			float gradingDuration = 0;
			if (FixedColorGrade != null) {
				grade = FixedColorGrade;
			}
			else if (TransitionTimer < 7) {
				gradingDuration = TransitionToDuration;
				// Both arrays are indexed by the period enum value, so each needs an entry for
				// every period.
				grade = m_TransitionColors[(int)CurrentPeriod];
			}
			else {
				gradingDuration = TransitionPeriodDuration;
				grade = m_PeriodColors[(int)CurrentPeriod];
			}

			if (CurrentColorGrade != grade) {
				CurrentColorGrade = grade;
				gradingEffect.applyColorGrading(CurrentColorGrade, gradingDuration);
			}
		}

		void UpdateSunAzimuth() {
			float azimuth = GetAzimuth();
			// At 6 hours the azimuth is -90, so the container turns to 90 degrees.
			SunAzimuthContainer.localEulerAngles = Vector3.forward * (azimuth + 180);

			float dayTimeSolarZenith = SunZenithCurve.Evaluate(GetHours() / 24);
			float maxSolarZenith = -45;
			float minSolarZenith = -80;
			// The zenith curve's value for the time of day sets the tilt between -80 and -45
			// degrees.
			SunZenithContainer.localEulerAngles = Vector3.right * Mathf.Lerp(minSolarZenith, maxSolarZenith, dayTimeSolarZenith);
		}

		void UpdateShadowColor() {
			Color color = ShadowColorCurve.Evaluate(GetHours() / 24);
			_ShadowFilter.ShadowColor = color;
		}

		float GetAzimuth() {
			return Utils.Wrap(-GetHours() / 24 * 360, -180, 180);
		}

		private void OnDisable() {
			// Clearing the grade makes the first UpdateColorGrading after re-enabling apply it
			// again.
			CurrentColorGrade = null;
		}

		float GetHours() {
			if (FixedHours >= 0)
				return FixedHours;
			return Game.Time.hours;
		}

		Color getAmbient() {
			float normalizedTime = GetHours() / 24;
			float m = AmbientIntensityCurve.Evaluate(normalizedTime);
			return new Color(m, m, m, 1);
		}
	}
}
