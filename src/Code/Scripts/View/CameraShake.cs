/*
 * Adds the game's current camera shake offset to the virtual camera's position during the Noise
 * stage of each Cinemachine pipeline update.
 */
using Cinemachine;
using UnityEngine;

namespace Melnelin
{
	public class CameraShake : CinemachineExtension
	{
		protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
		{
			if (stage == CinemachineCore.Stage.Noise)
			{
				state.PositionCorrection += (Vector3)Game.Camera.ShakeOffset;
			}
		}
	}
}
