// Stand-in for UnityEngine.ParticleSystem: the modules write into the system's state, and Play, Stop,
// Clear and isPlaying work on it. No particle is simulated or drawn.
using System;

namespace UnityEngine
{
	public enum ParticleSystemShapeType
	{
		Sphere = 0,
		Box = 5,
		Mesh = 6,
		Circle = 10
	}

	public enum ParticleSystemMeshShapeType
	{
		Vertex,
		Edge,
		Triangle
	}

	public sealed class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			/// <summary>
			/// Only a constant is held. Unity's MinMaxCurve also has curve and two-constant modes,
			/// absent here.
			/// </summary>
			public float constant;

			public MinMaxCurve(float constant) { this.constant = constant; }

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public Color colorMin;
			public Color colorMax;
			public Gradient gradient;

			public MinMaxGradient(Color color) { colorMin = color; colorMax = color; gradient = null; }

			/// <summary>The gradient's colour at <paramref name="lerpFactor"/>, or the blend of the two colours.</summary>
			public Color Evaluate(float lerpFactor) => gradient != null ? gradient.Evaluate(lerpFactor) : Color.Lerp(colorMin, colorMax, lerpFactor);
		}

		[Serializable]
		public struct Burst
		{
			public float time;
			public float count;

			public Burst(float time, float count) { this.time = time; this.count = count; }
		}

		public struct MainModule
		{
			internal ParticleSystem m_System;
			public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
			public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
		}

		public struct EmissionModule
		{
			internal ParticleSystem m_System;
			public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }

			public void SetBurst(int index, Burst burst)
			{
				if (m_System.m_Bursts.Length <= index)
					Array.Resize(ref m_System.m_Bursts, index + 1);
				m_System.m_Bursts[index] = burst;
			}
		}

		public struct ShapeModule
		{
			internal ParticleSystem m_System;
			public ParticleSystemShapeType shapeType { get => m_System.m_ShapeType; set => m_System.m_ShapeType = value; }
			public ParticleSystemMeshShapeType meshShapeType { get => m_System.m_MeshShapeType; set => m_System.m_MeshShapeType = value; }
			public Mesh mesh { get => m_System.m_ShapeMesh; set => m_System.m_ShapeMesh = value; }
			public Vector3 position { get => m_System.m_ShapePosition; set => m_System.m_ShapePosition = value; }
			public Vector3 rotation { get => m_System.m_ShapeRotation; set => m_System.m_ShapeRotation = value; }
			public Vector3 scale { get => m_System.m_ShapeScale; set => m_System.m_ShapeScale = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			internal ParticleSystem m_System;
			public MinMaxCurve y { get => m_System.m_VelocityY; set => m_System.m_VelocityY = value; }
		}

		internal MinMaxCurve m_StartLifetime = 5f;
		internal MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		internal MinMaxCurve m_RateOverTime = 10f;
		internal Burst[] m_Bursts = new Burst[0];
		internal ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Box;
		internal ParticleSystemMeshShapeType m_MeshShapeType;
		internal Mesh m_ShapeMesh;
		internal Vector3 m_ShapePosition;
		internal Vector3 m_ShapeRotation;
		internal Vector3 m_ShapeScale = Vector3.one;
		internal MinMaxCurve m_VelocityY = 1f;
		[NonSerialized] private bool m_Playing = true;
		[NonSerialized] private bool m_Paused;

		public MainModule main => new MainModule { m_System = this };
		public EmissionModule emission => new EmissionModule { m_System = this };
		public ShapeModule shape => new ShapeModule { m_System = this };
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule { m_System = this };

		public bool isPlaying => m_Playing;
		public bool isPaused => m_Paused;

		public void Play() => (m_Playing, m_Paused) = (true, false);
		public void Stop() => (m_Playing, m_Paused) = (false, false);
		public void Pause() => (m_Playing, m_Paused) = (false, true);
		/// <summary>
		/// Empty because no particles are kept. Unity's Clear removes the live particles.
		/// </summary>
		public void Clear() { }
	}
}
