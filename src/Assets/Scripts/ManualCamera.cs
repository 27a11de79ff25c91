/*
 * Debug camera that a key toggles, only while DebugMenu.DEBUG_KEYS is set. When turned on, it
 * copies the scene camera's position and orthographic size onto a Cinemachine virtual camera and
 * enables that camera. After that, input axes move and zoom the camera every frame.
 */
using UnityEngine;
using Cinemachine;

namespace Melnelin {
	public class ManualCamera : MonoBehaviour {
		public float MovementSpeed = 10;
		public float ZoomSpeed = 10;
		public bool Active;

		[SerializeField]
		private CinemachineVirtualCamera ManualCM;

		private bool IsAllowed() {
			return DebugMenu.DEBUG_KEYS;
		}

		private void Update ()
		{
			if(IsAllowed() && GameInput.GetButtonDown("Debug Cam Toggle")) {
				Active = !Active;
				Debug.Log($"DebugCam {Active}");
				if(Active) {
					// Copying the scene camera first makes the debug view start from what was on
					// screen.
					ManualCM.transform.position = Game.Camera.SceneCamera.transform.position;
					ManualCM.m_Lens.OrthographicSize = Game.Camera.SceneCamera.orthographicSize;
				}
				ManualCM.gameObject.SetActive(Active);
			}

			if(Active) {
				Vector2 moveDir = new Vector2(GameInput.GetAxis("Debug Cam Horizontal"), GameInput.GetAxis("Debug Cam Vertical"));
				ManualCM.transform.position += (Vector3)moveDir * MovementSpeed * Time.deltaTime;

				float zoomDir = GameInput.GetAxis("Debug Cam Zoom");
				float zoomValue = ManualCM.m_Lens.OrthographicSize + zoomDir * ZoomSpeed * Time.deltaTime;
				// Positive zoom input enlarges the orthographic size, which zooms out, and the
				// size is held between 1 and 150.
				zoomValue = Mathf.Clamp(zoomValue, 1f, 150f);
				ManualCM.m_Lens.OrthographicSize = zoomValue;
			}
		}
	}
}
