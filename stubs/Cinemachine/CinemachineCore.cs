// Stand-in for Cinemachine 2.x's core: the virtual camera base (priority, extensions), the camera state
// and the extension base class that CameraShake derives from.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
	public interface ICinemachineCamera
	{
		GameObject VirtualCameraGameObject { get; }
	}

	public sealed class CinemachineCore
	{
		public enum Stage
		{
			Body,
			Aim,
			Noise,
			Finalize
		}
	}

	/// <summary>What the pipeline computes for one frame; extensions add their correction to it.</summary>
	public struct CameraState
	{
		public Vector3 PositionCorrection;
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
	{
		/// <summary>Enabled virtual cameras, the most recently enabled last.</summary>
		internal static readonly List<CinemachineVirtualCameraBase> s_Live = new List<CinemachineVirtualCameraBase>();

		private readonly List<CinemachineExtension> m_Extensions = new List<CinemachineExtension>();

		public int m_Priority = 10;

		public int Priority { get => m_Priority; set => m_Priority = value; }

		public GameObject VirtualCameraGameObject => gameObject;

		/// <summary>The virtual camera that manages this one (a state-driven camera it is a child of), or null.</summary>
		internal CinemachineVirtualCameraBase ParentCamera => transform.parent != null ? transform.parent.GetComponent<CinemachineVirtualCameraBase>() : null;

		public void AddExtension(CinemachineExtension extension)
		{
			if (!m_Extensions.Contains(extension))
				m_Extensions.Add(extension);
		}

		internal void InvokeExtensions(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
		{
			foreach (CinemachineExtension extension in m_Extensions.ToArray())
				if (extension != null && extension.enabled)
					extension.InvokeCallback(vcam, stage, ref state, deltaTime);
		}

		private void OnEnable()
		{
			s_Live.Remove(this);
			s_Live.Add(this);
		}

		private void OnDisable() => s_Live.Remove(this);
	}

	public abstract class CinemachineExtension : MonoBehaviour
	{
		/// <summary>Connects to the virtual camera on the same object, if any.</summary>
		protected virtual void Awake()
		{
			CinemachineVirtualCameraBase vcam = GetComponent<CinemachineVirtualCameraBase>();
			if (vcam != null)
				vcam.AddExtension(this);
		}

		internal void InvokeCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
			=> PostPipelineStageCallback(vcam, stage, ref state, deltaTime);

		protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
	}
}
