// The host's part for the camera rig's state machine: the animator whose state (Walk, Drive, Dock, Zip) picks the
// state-driven camera's live child, and the framing transposer that each virtual camera frames its target with;
// the debug camera's virtual camera starts hidden.
using Cinemachine;
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void CameraStates(GameCamera rig)
		{
			Wiring.Hidden.Add("ManualCamera.ManualCM");
			rig.CameraStateAnimator = Add<Animator>(rig.transform, "CameraState");
			rig.StateCamera.m_AnimatedTarget = rig.CameraStateAnimator;
			(string state, CinemachineVirtualCamera vcam)[] states = { ("Walk", rig.WalkCamera), ("Drive", rig.DriveCamera), ("Dock", rig.DockCamera), ("Zip", rig.WalkCamera) };
			rig.StateCamera.m_Instructions = System.Array.ConvertAll(states, s => new CinemachineStateDrivenCamera.Instruction { m_FullHash = Animator.StringToHash(s.state), m_VirtualCamera = s.vcam });
			foreach (CinemachineVirtualCameraBase vcam in rig.StateCamera.ChildCameras)
				Wiring.Child(vcam.transform, "Body").AddComponent<CinemachineFramingTransposer>();
		}
	}
}
