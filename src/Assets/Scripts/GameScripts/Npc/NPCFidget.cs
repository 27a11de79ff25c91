/*
 * Makes an NPC fidget around its resting local pose. A looping coroutine picks a random offset of
 * up to 0.1 units per axis and up to 10 degrees of rotation, then eases out to it. It pauses up to
 * 2 seconds, eases back, then rests for 2 to 7 seconds before the next twitch.
 */
using System.Collections;
using UnityEngine;

namespace Melnelin{

	public class NPCFidget : MonoBehaviour {


		private Vector2 m_LocalOriginPosition;
		private float m_LocalOriginRotation;
		private Vector2 m_LocalTargetPosition;
		private float m_LocalTargetRotation;
		private float m_FidgetSpeedCurrent;
		private float m_Timer;

		public float m_FidgetMoveSpeed = 2;

		void Start () {
			m_LocalOriginPosition = transform.localPosition;
			m_LocalOriginRotation = transform.localEulerAngles.z;
			// The flag keeps OnEnable from starting a second loop before Start has recorded the
			// origin. After that, re-enabling restarts the loop, since deactivating a GameObject
			// stops its coroutines.
			started = true;
			StartCoroutine (Fidget());
		}

		public Vector2 localOrigin {
			get {return m_LocalOriginPosition;}
			set {m_LocalOriginPosition = value; m_LocalTargetPosition = value;}
		}

		bool started = false;
		void OnEnable () {
			if (started) StartCoroutine (Fidget());
		}

		IEnumerator Fidget () {
			while (true) {
				m_LocalTargetPosition = m_LocalOriginPosition + new Vector2 (Random.Range (-0.1f, 0.1f), Random.Range (-0.1f, 0.1f));
				m_LocalTargetRotation = m_LocalOriginRotation + Random.Range (-10f, 10f);
				// The speed is in timer units per second. With the default of 2 it ranges from 2
				// to 6, so each leg lasts between 1/6 and 1/2 second.
				m_FidgetSpeedCurrent = m_FidgetMoveSpeed + Random.value * 4f;
				m_Timer = 0;
				while (m_Timer < 1f) {
					transform.localPosition = Vector2.Lerp (m_LocalOriginPosition, m_LocalTargetPosition, m_Timer);
					Vector3 pos = transform.localEulerAngles;
					pos.z = Mathf.Lerp (m_LocalOriginRotation, m_LocalTargetRotation, m_Timer);
					transform.localEulerAngles = pos;
					m_Timer += Time.deltaTime * m_FidgetSpeedCurrent;
					yield return new WaitForEndOfFrame ();
				}

				yield return new WaitForSeconds (Random.value * 2f);

				m_Timer = 0;
				while (m_Timer < 1f) {
					transform.localPosition = Vector2.Lerp (m_LocalTargetPosition, m_LocalOriginPosition, m_Timer);
					Vector3 pos = transform.localEulerAngles;
					pos.z = Mathf.Lerp (m_LocalTargetRotation, m_LocalOriginRotation, m_Timer);
					transform.localEulerAngles = pos;
					m_Timer += Time.deltaTime * m_FidgetSpeedCurrent;
					yield return new WaitForEndOfFrame ();
				}
				yield return new WaitForSeconds (2 + Random.value * 5f);
			}
		}
	}
}
