/*
 * Checks small visual and sound components by stepping the engine loop. The first class needs no
 * game: it builds bare objects with Make or new GameObject, often inactive so that fields can be
 * set before the component's enable runs, steps EngineLoop with fixed frame times and checks
 * colours, transforms, particle settings or the FMOD events recorded as played. The second class
 * runs inside the game, where the camera follows the player, story triggers write log lines and
 * spawned effects land under the current room.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A18: visual and sound components, run on the engine loop from their Unity messages.</summary>
	public class A18VisualTests : EngineTest
	{
		/// <summary>
		/// Created inactive so the start delay of -0.5 s is set before the component is enabled;
		/// the caller activates it.
		/// </summary>
		private static LightBlink Blink(Transform parent = null)
		{
			var sprite = Make<SpriteRenderer>(parent);
			sprite.gameObject.SetActive(false);
			var blink = sprite.gameObject.AddComponent<LightBlink>();
			blink.m_RandomStartDelay = -0.5f;
			return blink;
		}

		/// <summary>
		/// Reads the colour the component has written to its sprite, white for on and black for off
		/// in these tests.
		/// </summary>
		private static Color Colour(Component c) => c.GetComponent<SpriteRenderer>().color;

		[Fact]
		public void LightBlinkSwitchesOnItsTimerAndAChildCopiesIt()
		{
			// The copy is a child of the main blink and follows it through copyParent; colours
			// must match from the third sample on.
			LightBlink blink = Blink(), copy = Blink(blink.transform);
			blink.gameObject.SetActive(true);
			copy.gameObject.SetActive(true);
			copy.copyParent = blink;
			var seen = new List<Color>();
			foreach (int frames in new[] { 4, 10, 2, 8, 2 })
			{
				EngineLoop.Run(frames, 0.1f);
				seen.Add(Colour(blink));
				if (seen.Count > 2)
					Assert.Equal(Colour(blink), Colour(copy));
			}
			// At 0.4, 1.4, 1.6, 2.4 and 2.6 s; the timer starts at -0.5 s: on for 1 s of it, off for 1 s, then anew.
			Assert.Equal(new[] { Color.white, Color.white, Color.black, Color.black, Color.white }, seen);
		}

		/// <summary>
		/// At 60 beats per minute a beat lasts 1 s. Five frames of 0.1 s, then ten more each time,
		/// sample at 0.5, 1.5, 2.5 and 3.5 s, each mid-beat, so the light reads white, black,
		/// white, black.
		/// </summary>
		[Fact]
		public void LightBlinkTogglesOnTheMusicBeat()
		{
			LightBlink blink = Blink();
			var profile = ScriptableObject.CreateInstance<AudioSyncProfileSO>();
			profile.BeatsPerMinute = 60f;
			Set(blink, "_audioSyncProfile", profile);
			blink.gameObject.SetActive(true);
			var seen = new List<Color>();
			for (int i = 0; i < 4; i++)
			{
				EngineLoop.Run(i == 0 ? 5 : 10, 0.1f);
				seen.Add(Colour(blink));
			}
			Assert.Equal(new[] { Color.white, Color.black, Color.white, Color.black }, seen);
		}

		/// <summary>
		/// Over 300 frames of 0.05 s the position stays within 0.3 of (2, 1) and moves at least
		/// once, and the alpha dips below 1 but never under 0.85.
		/// </summary>
		[Fact]
		public void LightSwayJittersAroundItsOriginAndDipsItsAlpha()
		{
			var sway = Make<SpriteRenderer>().gameObject.AddComponent<LightSway>();
			sway.transform.localPosition = new Vector3(2f, 1f, 0f);
			float minAlpha = 1f;
			bool moved = false;
			for (int i = 0; i < 300; i++)
			{
				EngineLoop.Frame(0.05f);
				Vector3 p = sway.transform.localPosition;
				Assert.InRange(p.x, 1.7f, 2.3f);
				Assert.InRange(p.y, 0.7f, 1.3f);
				moved |= p != new Vector3(2f, 1f, 0f);
				minAlpha = Mathf.Min(minAlpha, Colour(sway).a);
			}
			Assert.True(moved);
			Assert.InRange(minAlpha, 0.85f, 0.999f);
		}

		/// <summary>
		/// Each 0.101 s step is just over the 0.1 s of 10 fps, so every step moves exactly one
		/// frame. burst plays f0 to f2 once and holds f2; burn loops back to index 1, giving f0 f1
		/// f2 f1 f2, and the next step has reached f1, where Stop leaves the sprite.
		/// </summary>
		[Fact]
		public void AnimatedSpritePlaysItsFramesOnceOrLoops()
		{
			var go = new GameObject("fire");
			go.SetActive(false);
			var renderer = go.AddComponent<SpriteRenderer>();
			var anim = go.AddComponent<AnimatedSprite>();
			Sprite[] f = { Sprite.Placeholder("f0"), Sprite.Placeholder("f1"), Sprite.Placeholder("f2") };
			anim.m_Animations = new[]
			{
				new AnimatedSprite.AnimatedSpriteAnimation { m_Name = "burst", m_Frames = f, m_FPS = 10f },
				new AnimatedSprite.AnimatedSpriteAnimation { m_Name = "burn", m_Frames = f, m_FPS = 10f, m_Loop = true, m_LoopFrom = 1 }
			};
			go.SetActive(true);
			Assert.False(anim.isPlaying);
			var seen = new List<string>();
			anim.Play("burst");
			for (int i = 0; i < 4; i++)
			{
				seen.Add(renderer.sprite.name);
				EngineLoop.Frame(0.101f);
			}
			Assert.False(anim.isPlaying);
			anim.Play("burn");
			for (int i = 0; i < 5; i++)
			{
				seen.Add(renderer.sprite.name);
				EngineLoop.Frame(0.101f);
			}
			Assert.Equal(new[] { "f0", "f1", "f2", "f2", "f0", "f1", "f2", "f1", "f2" }, seen);
			anim.Stop();
			EngineLoop.Frame(0.101f);
			Assert.False(anim.isPlaying);
			Assert.Equal("f1", renderer.sprite.name);
		}

		/// <summary>
		/// A body starting at x = -3 at 10 units/s crosses the stalk's trigger within ten 0.05 s
		/// frames, pushing the high part off zero and spawning the bump effect under the stalk.
		/// Once the body is gone, 240 frames bring both parts back to zero and remove the effect.
		/// </summary>
		[Fact]
		public void StalkSwaysWhenBumpedThenSettlesBack()
		{
			var stalk = new GameObject("stalk");
			stalk.SetActive(false);
			stalk.AddComponent<BoxCollider2D>().isTrigger = true;
			var s = stalk.AddComponent<Stalk>();
			s.m_High = Make<SpriteRenderer>(stalk.transform).gameObject;
			s.m_Mid = new GameObject("mid");
			s.m_Mid.transform.SetParent(stalk.transform, false);
			s.BumpEffect = new GameObject("bump").AsPrefab();
			// The bump prefab is inactive test content; its clones are found by the '(Clone)'
			// suffix.
			stalk.SetActive(true);
			var body = Make<Rigidbody2D>();
			body.gameObject.AddComponent<CircleCollider2D>();
			body.transform.position = new Vector3(-3f, 0f, 0f);
			body.velocity = new Vector2(10f, 0f);
			EngineLoop.Run(10, 0.05f);
			Assert.NotEqual(Vector3.zero, s.m_High.transform.localPosition);
			Assert.NotNull(stalk.transform.Find("bump(Clone)"));
			body.gameObject.SetActive(false);
			EngineLoop.Run(240, 0.05f);
			Assert.Equal(Vector3.zero, s.m_High.transform.localPosition);
			Assert.Equal(Vector3.zero, s.m_Mid.transform.localPosition);
			Assert.Null(stalk.transform.Find("bump(Clone)"));
		}

		/// <summary>
		/// The body's collider overlaps the listener at the origin, so the first frame reports a
		/// collision with it. The trigger delegate is attached only after that, and moving the
		/// listener onto the trigger at x = 10 makes the trigger collider the entered one.
		/// </summary>
		[Fact]
		public void PhysicsListenerRelaysContactsToItsDelegates()
		{
			var listener = Make<PhysicsListener>();
			listener.gameObject.AddComponent<BoxCollider2D>();
			var body = Make<Rigidbody2D>();
			body.gameObject.AddComponent<BoxCollider2D>();
			var trigger = Make<BoxCollider2D>();
			trigger.isTrigger = true;
			// The kinematic body gives the trigger collider a rigidbody without letting physics
			// move it.
			trigger.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
			trigger.transform.position = new Vector3(10f, 0f, 0f);
			Collider2D touched = null, entered = null;
			listener.OnCollisionEnter = c => touched = c.collider;
			EngineLoop.Frame(0.05f);
			Assert.Same(body.GetComponent<Collider2D>(), touched);
			listener.OnTriggerEnter = c => entered = c;
			listener.transform.position = trigger.transform.position;
			EngineLoop.Frame(0.05f);
			Assert.Same(trigger, entered);
		}

		/// <summary>
		/// Palette entry 1 gives (1, 0.6, 0) and KeepAlpha keeps the image's 0.5. Entry 7 has no
		/// colour, so OnColorUpdated leaves the blue in place.
		/// </summary>
		[Fact]
		public void ColoredElementTakesItsPaletteColourUnlessTheIdIsUnknown()
		{
			var image = Make<UnityEngine.UI.Image>();
			image.color = new Color(1f, 1f, 1f, 0.5f);
			var element = image.gameObject.AddComponent<ColoredElement>();
			element.Color = 1;
			element.KeepAlpha = true;
			Example.Wiring.Fill(image.gameObject);
			EngineLoop.Frame(0.05f);
			Assert.Equal(new Color(1f, 0.6f, 0f, 0.5f), image.color);
			image.color = Color.blue;
			element.Color = 7;
			element.OnColorUpdated();
			Assert.Equal(Color.blue, image.color);
		}

		/// <summary>
		/// With no game running, a bare path gets the 'event:/' prefix, and a path that already has
		/// it plays as given.
		/// </summary>
		[Fact]
		public void AnimationEventSoundWithoutAGamePlaysTheEventItself()
		{
			var listener = Make<AnimationEventListener>();
			listener.Sound("fx/spark");
			listener.Sound("event:/fx/pop");
			Assert.Equal(new[] { "event:/fx/spark", "event:/fx/pop" }, FMODUnity.RuntimeManager.Played.Select(p => p.Path));
		}

		[Fact]
		public void RotateSpinsTowardItsTargetSpeed()
		{
			var rotate = Make<Rotate>();
			rotate.TargetSpeed = 90f;
			rotate.Acceleration = 45f;
			EngineLoop.Run(30, 0.1f);
			// The speed must end at the target, neither short of it nor past it.
			Assert.Equal(90f, rotate.Speed, 3);
			// 20 frames of 4.5k deg/s ramp (94.5 deg), then 10 frames at 90 deg/s (90 deg), about -z.
			Assert.Equal(360f - 184.5f, rotate.transform.localEulerAngles.z, 2);
		}

		/// <summary>
		/// With the period fixed at 0.2 s over 60 frames of 0.05 s, each axis stays within 0.5 to 2
		/// and at least one frame differs from unit scale.
		/// </summary>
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
			// Min and max are both 2, so the single target is 2 on every axis; with Once set, the
			// component disables itself after reaching it.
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
			// Activating after the shape is set lets the component read the final sizes;
			// activation also starts playback.
			go.SetActive(true);
			// 5*2 * 4*3 * 0.2 = 24
			Assert.Equal(24f, particles.emission.rateOverTime.constant, 3);
			Assert.True(particles.isPlaying);
		}

		/// <summary>
		/// The longest scaled side is x: 3 × 2 = 6, against 4 × 1 = 4 for y. With a y speed of 2,
		/// the expected lifetime of 3 matches 6 / 2.
		/// </summary>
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

		/// <summary>
		/// The speed is picked in 0.5 to 1.5, and the 0.5 s clip is not playing at once but starts
		/// within 30 frames of 0.02 s.
		/// </summary>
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

		/// <summary>
		/// With the delay fixed at 0.5 s, the parameter is still 0 after 0.25 s and in 3 to 5 after
		/// 1.25 s, so the maximum of 6 is never picked.
		/// </summary>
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

		/// <summary>
		/// The system is stopped while its object is inactive; enabling the object again must
		/// restart it.
		/// </summary>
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

		/// <summary>
		/// A 20 × 10 rectangle that is disabled beforehand: the shape becomes a mesh of its 4
		/// corners, the rate is the area, 200, times 0.003, and the collider stays disabled.
		/// </summary>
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

		/// <summary>
		/// Paired with the test above: an enabled collider keeps the enabled state it had.
		/// </summary>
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

	/// <summary>A18: the visual and sound components that reach the game (camera, player, audio, director, assets).</summary>
	public class A18VisualGameTests : GameTest
	{
		/// <summary>
		/// Scene camera position, which follows the player as Go moves it.
		/// </summary>
		private static Vector3 Cam => Game.Camera.SceneCamera.transform.position;

		/// <summary>
		/// Speaker and text of log entry 0; the tests that read it run a single story line first.
		/// </summary>
		private static string Said => Game.State.log[0].Name + ": " + Game.State.log[0].Text;

		/// <summary>Moves the player, which the camera follows, and runs a frame.</summary>
		private static void Go(float x, float y)
		{
			Game.Player.transform.position = new Vector3(x, y, 0f);
			Frames(1);
		}

		/// <summary>
		/// The command's 5 matches the radius the test expects. With wobble and lerp off, the moth
		/// keeps exactly 5 units from the lamp at (10, 0), and 30 frames turn it 90 degrees
		/// clockwise, a signed angle of -90.
		/// </summary>
		[Fact]
		public void OrbitCommandSendsAnOrbiterCirclingItsTarget()
		{
			Story("=== orbit ===\n>>> ORBIT Moth,Lamp,90,5");
			new GameObject("Lamp").transform.position = new Vector3(10f, 0f, 0f);
			var orbit = Make<Orbiting>(new GameObject("Moth").transform);
			Set(orbit, "WobbleDistance", 0f);
			Set(orbit, "LerpToTarget", false);
			Frames(1);
			Game.Trigger("orbit");
			Frames(2);
			Vector2 a = orbit.transform.position - new Vector3(10f, 0f, 0f);
			Frames(30);
			Vector2 b = orbit.transform.position - new Vector3(10f, 0f, 0f);
			Assert.Equal(5f, a.magnitude, 3);
			Assert.Equal(5f, b.magnitude, 3);
			Assert.Equal(-90f, Vector2.SignedAngle(a, b), 1);
		}

		/// <summary>
		/// Spring 100: the player passing at 8 units/s pushes the bush to between 30.15 and 31, and
		/// once the player leaves it springs back to within 0.01 of x = 30 with y at 0.
		/// </summary>
		[Fact]
		public void RustleBumpedByThePlayerSpringsBackToItsPlace()
		{
			var bush = new GameObject("bush");
			bush.SetActive(false);
			bush.transform.position = new Vector3(30f, 0f, 0f);
			bush.AddComponent<BoxCollider2D>().isTrigger = true;
			bush.AddComponent<Rustle>().m_Spring = 100f;
			bush.SetActive(true);
			Frames(1);
			Game.Player.GetComponent<Rigidbody2D>().velocity = new Vector2(8f, 0f);
			Go(30f, 0f);
			Frames(8);
			Assert.InRange(bush.transform.position.x, 30.15f, 31f);
			Game.Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			Go(0f, 0f);
			Frames(300);
			Assert.InRange(bush.transform.position.x, 29.99f, 30.01f);
			Assert.Equal(0f, bush.transform.position.y, 3);
		}

		/// <summary>
		/// The rest point sits one unit below the body and x to its side; the tip target is a
		/// separate object with no parent.
		/// </summary>
		private static LegIK Leg(Transform body, float x)
		{
			var leg = Make<LegIK>(body);
			leg.TipDefault = new GameObject("rest").transform;
			leg.TipDefault.SetParent(body, false);
			leg.TipDefault.localPosition = new Vector3(x, -1f, 0f);
			leg.TipIKTarget = new GameObject("tip").transform;
			leg.AudioStep = "event:/walker/step";
			Set(leg, "_impactEffect", new GameObject("dust").AsPrefab());
			return leg;
		}

		/// <summary>
		/// Each leg steps only while its partner is planted. The first frame plants both, playing
		/// two sounds. After the body moves 3 units, a steps first to its rest x plus 3, 2, while b
		/// holds at 1; then b steps to 4. That gives four sounds and four dust puffs at y = -1, and
		/// the puffs are gone 60 frames later.
		/// </summary>
		[Fact]
		public void LegStepsWhenItsPartnerStandsAndStampsWithASound()
		{
			var body = new GameObject("walker").transform;
			LegIK a = Leg(body, -1f), b = Leg(body, 1f);
			a.MoveIfGrounded = b;
			b.MoveIfGrounded = a;
			Frames(1);
			Assert.Equal(2, FMODUnity.RuntimeManager.Played.Count);
			body.position = new Vector3(3f, 0f, 0f);
			Frames(3);
			Assert.InRange(a.TipIKTarget.position.x, -0.9f, 1.9f);
			Assert.Equal(1f, b.TipIKTarget.position.x);
			Frames(6);
			Assert.Equal(new Vector3(2f, -1f, 0f), a.TipIKTarget.position);
			Assert.Equal(3, FMODUnity.RuntimeManager.Played.Count(p => p.Path == "event:/walker/step"));
			Frames(10);
			Assert.Equal(new Vector3(4f, -1f, 0f), b.TipIKTarget.position);
			Assert.Equal(4, FMODUnity.RuntimeManager.Played.Count);
			Assert.Equal(4, Game.CurrentRoom.transform.Cast<Transform>().Count(t => t.name == "dust(Clone)" && t.position.y == -1f));
			Frames(60);
			Assert.Null(Game.CurrentRoom.transform.Find("dust(Clone)"));
		}

		/// <summary>
		/// Ortho size 20 is twice the layer's default of 10. With the camera at (10, 4), the layer
		/// moves half as far, to (5, 2), keeps its z, and its x scale becomes 1.5. The rays sit at
		/// the camera's top edge, 4 + 20 = 24, and the sun's alpha becomes the dust's start alpha.
		/// </summary>
		[Fact]
		public void ParallaxLayersAndSunRaysFollowTheCamera()
		{
			Game.Camera.WalkCamera.m_Lens.OrthographicSize = 20f;
			var layer = Make<WorldParallax>();
			layer.transform.position = new Vector3(0f, 0f, 5f);
			layer.m_MovementRatio = 0.5f;
			Set(layer, "_DefaultCamSize", 10f);
			Set(layer, "_ScaleRatio", 0.5f);
			var dust = Make<ParticleSystem>();
			dust.gameObject.AddComponent<ParallaxParticles>();
			var sun = Make<SunEffect>();
			sun.m_Rays = new GameObject("rays").transform;
			sun.m_Particles = dust;
			Go(0f, 0f);
			Go(10f, 4f);
			sun.alpha = 0.5f;
			Frames(1);
			Assert.Equal(new Vector2(10f, 4f), (Vector2)Cam);
			Assert.Equal(new Vector3(5f, 2f, 5f), layer.transform.position);
			Assert.Equal(1.5f, layer.transform.localScale.x, 4);
			Assert.True(Vector3.Distance(new Vector3(356f, 10f, 0f), dust.transform.eulerAngles) < 1e-3f);
			Assert.Equal(new Vector2(10f, 24f), (Vector2)sun.m_Rays.position);
			Assert.Equal(0.5f, dust.main.startColor.colorMax.a);
		}

		/// <summary>
		/// Builds a UI object with a RectTransform, parented without keeping world position.
		/// </summary>
		private static RectTransform Rect(string name, Transform parent = null)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return (RectTransform)go.transform;
		}

		/// <summary>
		/// Four items take the two sprites in turn. Points spaced evenly on a circle pair up
		/// opposite each other with a shared midpoint, so p0 + p2 equals p1 + p3, while p0
		/// differing from p2 rules out items stacked in one place. The items are also rotated and
		/// keep moving.
		/// </summary>
		[Fact]
		public void TitleItemsOrbitEvenlyAndSpin()
		{
			RectTransform canvas = Rect("Title");
			canvas.gameObject.SetActive(false);
			var orbit = canvas.gameObject.AddComponent<TitleItemOrbit>();
			Set(orbit, "CircleOrbit", Rect("circle", canvas));
			Set(orbit, "ItemContainer", Rect("items", canvas));
			var template = Rect("item", canvas).gameObject.AddComponent<UnityEngine.UI.Image>();
			Set(orbit, "ItemTemplate", template);
			Set(orbit, "ItemCount", 4);
			Set(orbit, "ItemSprites", new List<Sprite> { Sprite.Placeholder("cup"), Sprite.Placeholder("key") });
			canvas.gameObject.SetActive(true);
			Frames(10);
			var items = canvas.GetComponentsInChildren<UnityEngine.UI.Image>().Where(i => i != template).ToArray();
			Assert.Equal(new[] { "cup", "key", "cup", "key" }, items.Select(i => i.sprite.name));
			Vector2[] p = items.Select(i => i.rectTransform.anchoredPosition).ToArray();
			Assert.True(Vector2.Distance(p[0] + p[2], p[1] + p[3]) < 0.1f);
			Assert.True(Vector2.Distance(p[0], p[2]) > 1f);
			Assert.NotEqual(0f, items[0].rectTransform.eulerAngles.z);
			Frames(5);
			Assert.NotEqual(p[0], items[0].rectTransform.anchoredPosition);
		}

		/// <summary>
		/// With ortho size 20 and the 16:9 view the test assumes, the point 20·16/9 right of and 10
		/// above the camera is the right edge at three-quarter height. Relative to the panel at
		/// (960, 540), that is the expected (960, 270), which matches a 1920 × 1080 screen.
		/// </summary>
		[Fact]
		public void WorldFixtureUIPinsItselfToAWorldPoint()
		{
			Game.Camera.WalkCamera.m_Lens.OrthographicSize = 20f;
			RectTransform panel = Rect("panel");
			panel.position = new Vector3(960f, 540f, 0f);
			RectTransform marker = Rect("marker", panel);
			var fixture = marker.gameObject.AddComponent<WorldFixtureUI>();
			fixture.MaintainScale = 0.5f;
			Go(0f, 0f);
			fixture.WorldPosition = Cam + new Vector3(20f * 16f / 9f, 10f, 0f);
			Frames(1);
			Assert.Equal(new Vector2(960f, 270f), marker.anchoredPosition);
			Assert.Equal(12f, marker.localScale.x, 4);
		}

		/// <summary>
		/// The player placed at 39.5 hits the wall at 40: sparks spawn under the room near the
		/// contact, the bump story logs its line, and the sparks are gone 100 frames later.
		/// </summary>
		[Fact]
		public void CollisionSpawnerSparksAndTriggersWhenThePlayerHitsIt()
		{
			Story("=== bump ===\nTin: Ouch.");
			var wall = new GameObject("wall");
			wall.SetActive(false);
			wall.transform.SetParent(Game.CurrentRoom.transform, false);
			wall.transform.position = new Vector3(40f, 0f, 0f);
			wall.AddComponent<BoxCollider2D>();
			var spawner = wall.AddComponent<CollisionSpawner>();
			spawner.CollisionPrefab = new GameObject("sparks").AsPrefab();
			spawner.TriggerBump = "bump";
			wall.SetActive(true);
			Go(39.5f, 0f);
			Frames(2);
			Transform sparks = Game.CurrentRoom.transform.Find("sparks(Clone)");
			Assert.NotNull(sparks);
			Assert.InRange(sparks.position.x, 39f, 40.5f);
			Assert.Equal("Tin: Ouch.", Said);
			Frames(100);
			Assert.Null(Game.CurrentRoom.transform.Find("sparks(Clone)"));
		}

		/// <summary>
		/// Within two frames the object is moved under a new parent named DreamObject_ plus its
		/// name, placed where it was in the room, and the component disables itself. The wrapper's
		/// Animation plays once the player enters the trigger.
		/// </summary>
		[Fact]
		public void DreamObjectWrapsItselfAndPlaysAClipWhenThePlayerEnters()
		{
			var cup = new GameObject("Cup");
			cup.transform.SetParent(Game.CurrentRoom.transform, false);
			cup.transform.position = new Vector3(50f, 0f, 0f);
			cup.AddComponent<BoxCollider2D>().isTrigger = true;
			var dream = cup.AddComponent<DreamObject>();
			Frames(2);
			Transform wrap = cup.transform.parent;
			Assert.Equal("DreamObject_Cup", wrap.name);
			Assert.Same(Game.CurrentRoom.transform, wrap.parent);
			Assert.Equal(new Vector3(50f, 0f, 0f), wrap.position);
			Assert.False(dream.enabled);
			Animation clips = wrap.GetComponent<Animation>();
			Assert.False(clips.isPlaying);
			Go(50f, 0f);
			Frames(1);
			Assert.True(clips.isPlaying);
		}

		/// <summary>
		/// Time in view does not count toward the 2 s delay: 90 frames on screen leave it alive,
		/// and off screen it survives 55 frames and is gone by 65.
		/// </summary>
		[Fact]
		public void DespawnerDestroysAfterItsDelayOffScreenOnly()
		{
			Go(0f, 0f);
			var despawner = Make<Despawner>(Game.CurrentRoom.transform);
			despawner.m_DespawnDelay = 2f;
			Frames(90);
			Assert.True(despawner != null);
			despawner.transform.position = new Vector3(500f, 0f, 0f);
			Frames(55);
			Assert.True(despawner != null);
			Frames(10);
			Assert.True(despawner == null);
		}

		/// <summary>
		/// One listener fires each kind of event: a sound by path, a sound on the emitter, its
		/// onEvent callback, a story trigger, a pad vibration, and Pause, which leaves the playing
		/// clip at speed 0. A joystick is added and its Action held two frames before the events.
		/// </summary>
		[Fact]
		public void AnimationEventsPlaySoundsTriggerVibrateAndPause()
		{
			Story("=== hatch ===\nTin: It hatched.");
			var emitter = Make<FMODUnity.StudioEventEmitter>();
			var clips = Make<Animation>(emitter.transform);
			clips.AddClip(new AnimationClip { length = 2f }, "crack");
			var egg = clips.gameObject.AddComponent<AnimationEventListener>();
			string seen = null;
			egg.onEvent = e => seen = e;
			Rewired.ReInput.controllers.AddJoystick("pad");
			Rewired.ReInput.players.GetPlayer(0).SetButton(GameInput.Action, true, Rewired.ControllerType.Joystick);
			Frames(2);
			egg.Sound("fx/crack");
			egg.SoundLocal("fx/hum");
			egg.OnEvent("hatched");
			egg.Trigger("hatch");
			egg.Vibrate(0.3f);
			clips.Play("crack");
			egg.Pause();
			Frames(2);
			Assert.Equal(new[] { "event:/fx/crack", "event:/fx/hum" }, FMODUnity.RuntimeManager.Played.Take(2).Select(p => p.Path));
			Assert.True(emitter.IsPlaying());
			Assert.Equal("hatched", seen);
			Assert.Equal("Tin: It hatched.", Said);
			// The player's last vibration is expected as (0, 0.5, 0.3), the 0.3 being the amount
			// passed to Vibrate.
			Assert.Equal((0, 0.5f, 0.3f), Rewired.ReInput.players.GetPlayer(0).lastVibration);
			Assert.Equal(0f, clips["crack"].speed);
		}
	}
}
