// Stand-in for Cinemachine 2.x's cameras: the virtual camera (lens, Follow target, body component), the
// state-driven camera, the target group and the brain, which makes the enabled top-level virtual camera of
// highest priority live and each LateUpdate puts its Camera where that camera's live leaf is.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
	[Serializable]
	public struct LensSettings
	{
		public float OrthographicSize;
	}

	public abstract class CinemachineComponentBase : MonoBehaviour { }

	public class CinemachineFramingTransposer : CinemachineComponentBase
	{
		public float m_XDamping = 1f;
		public float m_YDamping = 1f;
		public float m_ZDamping = 1f;
		public float m_ScreenX = 0.5f;
		public float m_ScreenY = 0.5f;
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public Transform m_Follow;
		public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };

		public Transform Follow { get => m_Follow; set => m_Follow = value; }

		/// <summary>The component of type T on this camera's object or its children (where the host adds it).</summary>
		public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);

		public void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
		{
			if (target == m_Follow)
				transform.position += positionDelta;
		}
	}

	public class CinemachineStateDrivenCamera : CinemachineVirtualCameraBase
	{
		/// <summary>Maps an animator state to a child camera. Here m_FullHash is the state's
		/// Animator.StringToHash(short name), as the Animator stand-in reports it.</summary>
		[Serializable]
		public struct Instruction
		{
			public int m_FullHash;
			public CinemachineVirtualCameraBase m_VirtualCamera;
		}

		public Animator m_AnimatedTarget;
		public Instruction[] m_Instructions = new Instruction[0];

		public CinemachineVirtualCameraBase[] ChildCameras
		{
			get
			{
				var children = new List<CinemachineVirtualCameraBase>();
				foreach (Transform child in transform)
				{
					CinemachineVirtualCameraBase vcam = child.GetComponent<CinemachineVirtualCameraBase>();
					if (vcam != null)
						children.Add(vcam);
				}
				return children.ToArray();
			}
		}

		/// <summary>The enabled child that the animator's current state names, else the enabled child of highest priority.</summary>
		public ICinemachineCamera LiveChild
		{
			get
			{
				if (m_AnimatedTarget != null)
				{
					int hash = m_AnimatedTarget.GetCurrentAnimatorStateInfo(0).shortNameHash;
					foreach (Instruction instruction in m_Instructions)
						if (instruction.m_FullHash == hash && instruction.m_VirtualCamera != null && instruction.m_VirtualCamera.isActiveAndEnabled)
							return instruction.m_VirtualCamera;
				}
				CinemachineVirtualCameraBase best = null;
				foreach (CinemachineVirtualCameraBase child in ChildCameras)
					if (child.isActiveAndEnabled && (best == null || child.Priority > best.Priority))
						best = child;
				return best;
			}
		}
	}

	public class CinemachineTargetGroup : MonoBehaviour
	{
		[Serializable]
		public struct Target
		{
			public Transform target;
			public float weight;
			public float radius;
		}

		public Target[] m_Targets = new Target[0];

		public void AddMember(Transform t, float weight, float radius)
		{
			Array.Resize(ref m_Targets, m_Targets.Length + 1);
			m_Targets[m_Targets.Length - 1] = new Target { target = t, weight = weight, radius = radius };
		}
	}

	public class CinemachineBrain : MonoBehaviour
	{
		/// <summary>The enabled virtual camera of highest priority that no other manages; the latest enabled wins a tie.</summary>
		public ICinemachineCamera ActiveVirtualCamera
		{
			get
			{
				CinemachineVirtualCameraBase best = null;
				foreach (CinemachineVirtualCameraBase vcam in CinemachineVirtualCameraBase.s_Live)
					if (vcam.isActiveAndEnabled && vcam.ParentCamera == null && (best == null || vcam.Priority >= best.Priority))
						best = vcam;
				return best;
			}
		}

		/// <summary>Snaps the live leaf camera to its Follow target (keeping its z), runs the extensions of it and
		/// of its managers, then puts this object's Camera there with the leaf's lens size.</summary>
		private void LateUpdate()
		{
			var chain = new List<CinemachineVirtualCameraBase>();
			for (var vcam = ActiveVirtualCamera as CinemachineVirtualCameraBase; vcam != null; vcam = (vcam as CinemachineStateDrivenCamera)?.LiveChild as CinemachineVirtualCameraBase)
				chain.Add(vcam);
			Camera camera = GetComponent<Camera>();
			if (chain.Count == 0 || camera == null)
				return;
			CinemachineVirtualCameraBase leaf = chain[chain.Count - 1];
			var lensCam = leaf as CinemachineVirtualCamera;
			if (lensCam != null && lensCam.Follow != null)
			{
				Vector3 target = lensCam.Follow.position;
				leaf.transform.position = new Vector3(target.x, target.y, leaf.transform.position.z);
			}
			var state = new CameraState();
			foreach (CinemachineCore.Stage stage in Enum.GetValues(typeof(CinemachineCore.Stage)))
				for (int i = chain.Count - 1; i >= 0; i--)
					chain[i].InvokeExtensions(leaf, stage, ref state, Time.deltaTime);
			camera.transform.position = leaf.transform.position + state.PositionCorrection;
			if (lensCam != null)
				camera.orthographicSize = lensCam.m_Lens.OrthographicSize;
		}
	}
}
