/*
 * Every frame, pushes a color grade config to the camera's grading effect with zero duration,
 * defaulting to one found on the same object.
 */
using UnityEngine;

namespace Melnelin {
	public class ColorGradeProvider: MonoBehaviour {
		public ColorGradeConfig m_ColorGradeConfig;

		void Start() {
			if (m_ColorGradeConfig == null)
				m_ColorGradeConfig = GetComponent<ColorGradeConfig>();
		}

		void Update() {
			if (m_ColorGradeConfig != null)
				Game.Camera.ColorGradingEffect.applyColorGrading(m_ColorGradeConfig, 0);
		}
	}
}
