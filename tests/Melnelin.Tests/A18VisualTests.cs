using System.Linq;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A18: visual and sound components, run on the engine loop from their Unity messages.</summary>
	public class A18VisualTests : EngineTest
	{
		[Fact]
		public void RotateSpinsTowardItsTargetSpeed()
		{
			var rotate = Make<Rotate>();
			rotate.TargetSpeed = 90f;
			rotate.Acceleration = 45f;
			EngineLoop.Run(30, 0.1f);
			Assert.Equal(90f, rotate.Speed, 3);
			// 20 frames of 4.5k deg/s ramp (94.5 deg), then 10 frames at 90 deg/s (90 deg), about -z.
			Assert.Equal(360f - 184.5f, rotate.transform.localEulerAngles.z, 2);
		}

		[Fact]
		public void ScaleSwayMovesTheScaleWithinItsBounds()
		{
			var sway = Make<ScaleSway>();
			sway.MinScale = new Vector3(0.5f, 0.5f, 1f);
			sway.MaxScale = new Vector3(2f, 2f, 1f);
			sway.MinPeriod = sway.MaxPeriod = 0.2f;
			Vector3 seen = Vector3.one;
			for (int i = 0; i < 60; i++)
			{
				EngineLoop.Frame(0.05f);
				Vector3 s = sway.transform.localScale;
				Assert.InRange(s.x, 0.5f, 2f);
				Assert.InRange(s.y, 0.5f, 2f);
				if (s != Vector3.one)
					seen = s;
			}
			Assert.NotEqual(Vector3.one, seen);
		}

		[Fact]
		public void OnceSwayStopsAfterOneTarget()
		{
			var sway = Make<ScaleSway>();
			sway.MinScale = sway.MaxScale = new Vector3(2f, 2f, 2f);
			sway.MinPeriod = sway.MaxPeriod = 0.05f;
			sway.Once = true;
			EngineLoop.Run(200, 0.05f);
			Assert.False(sway.enabled);
			Assert.Equal(2f, sway.transform.localScale.x, 3);
		}

		[Fact]
		public void ParticleDensitySetsRateAndBurstFromTheShape()
		{
			var parent = new GameObject("area");
			parent.transform.localScale = new Vector3(2f, 3f, 1f);
			var go = new GameObject("dust");
			go.SetActive(false);
			go.transform.SetParent(parent.transform, false);
			var particles = go.AddComponent<ParticleSystem>();
			var shape = particles.shape;
			shape.scale = new Vector3(5f, 4f, 1f);
			go.AddComponent<ParticleDensity>();
			go.SetActive(true);
			// 5*2 * 4*3 * 0.2 = 24
			Assert.Equal(24f, particles.emission.rateOverTime.constant, 3);
			Assert.True(particles.isPlaying);
		}

		[Fact]
		public void ParticleLifeScaledSetsLifetimeFromTheLongestSide()
		{
			var parent = new GameObject("area");
			parent.transform.localScale = new Vector3(2f, 1f, 1f);
			var particles = Make<ParticleSystem>(parent.transform);
			var shape = particles.shape;
			shape.scale = new Vector3(3f, 4f, 1f);
			var velocity = particles.velocityOverLifetime;
			velocity.y = 2f;
			particles.gameObject.AddComponent<ParticleLifeScaled>();
			EngineLoop.Frame(0.02f);
			Assert.Equal(3f, particles.main.startLifetime.constant, 3);
		}

		[Fact]
		public void PlayAnimationPlaysItsStateOnStart()
		{
			var animator = Make<Animator>();
			var play = animator.gameObject.AddComponent<PlayAnimation>();
			Set(play, "_animationName", "wave");
			EngineLoop.Frame(0.02f);
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("wave"));
		}

		[Fact]
		public void RandomAnimationOffsetRandomisesSpeedAndDelaysTheClip()
		{
			var go = new GameObject("fan");
			go.SetActive(false);
			var animator = go.AddComponent<Animator>();
			var animation = go.AddComponent<Animation>();
			animation.AddClip(new AnimationClip { length = 0.5f }, "spin");
			go.AddComponent<RandomAnimationOffset>().RandomizeSpeed = true;
			go.SetActive(true);
			Assert.InRange(animator.speed, 0.5f, 1.5f);
			Assert.False(animation.isPlaying);
			bool played = false;
			for (int i = 0; i < 30 && !played; i++)
			{
				EngineLoop.Frame(0.02f);
				played = animation.isPlaying;
			}
			Assert.True(played);
		}

		[Fact]
		public void RandomAnimatorValueSetsAValueInItsRangeAfterTheDelay()
		{
			var animator = Make<Animator>();
			var random = animator.gameObject.AddComponent<RandomAnimatorValue>();
			Set(random, "ValueMin", 3);
			Set(random, "ValueMax", 6);
			Set(random, "ParameterName", "idle");
			Set(random, "DelayMin", 0.5f);
			Set(random, "DelayMax", 0.5f);
			EngineLoop.Run(5, 0.05f);
			Assert.Equal(0, animator.GetInteger("idle"));
			EngineLoop.Run(20, 0.05f);
			Assert.InRange(animator.GetInteger("idle"), 3, 5);
		}

		[Fact]
		public void ResetParticlesRestartsOnEnable()
		{
			var particles = Make<ParticleSystem>();
			particles.gameObject.AddComponent<ResetParticles>();
			particles.gameObject.SetActive(false);
			particles.Stop();
			particles.gameObject.SetActive(true);
			Assert.True(particles.isPlaying);
		}

		[Fact]
		public void ResetRotationClearsTheRotationOnStart()
		{
			var go = new GameObject("prop");
			go.transform.eulerAngles = new Vector3(0f, 0f, 45f);
			go.AddComponent<ResetRotation>();
			EngineLoop.Frame(0.02f);
			Assert.Equal(Quaternion.identity, go.transform.rotation);
		}

		[Fact]
		public void SpriteShapeParticlesEmitAlongThePolygon()
		{
			var go = new GameObject("shore");
			var poly = go.AddComponent<PolygonCollider2D>();
			poly.points = new[] { new Vector2(0f, 0f), new Vector2(20f, 0f), new Vector2(20f, 10f), new Vector2(0f, 10f) };
			poly.enabled = false;
			var emitter = new GameObject("foam");
			emitter.transform.SetParent(go.transform, false);
			var particles = emitter.AddComponent<ParticleSystem>();
			var ssp = emitter.AddComponent<SpriteShapeParticles>();
			Set(ssp, "PolyCollider", poly);
			EngineLoop.Frame(0.02f);
			var shape = particles.shape;
			Assert.Equal(ParticleSystemShapeType.Mesh, shape.shapeType);
			Assert.Equal(4, shape.mesh.vertices.Length);
			Assert.Equal(200f * 0.003f, particles.emission.rateOverTime.constant, 4);
			Assert.False(poly.enabled);
		}

		[Fact]
		public void SpriteShapeParticlesLeaveAnEnabledColliderEnabled()
		{
			var poly = Make<PolygonCollider2D>();
			var ssp = Make<ParticleSystem>(poly.transform).gameObject.AddComponent<SpriteShapeParticles>();
			Set(ssp, "PolyCollider", poly);
			EngineLoop.Frame(0.02f);
			Assert.True(poly.enabled);
		}
	}
}
