/*
 * Plays frame-by-frame sprite animations on whichever SpriteRenderer or UI Image sits on the same
 * object. Each animation either holds its own sprites or lists indices into the selected atlas.
 * Play picks an animation by name and restarts it, Update advances frames from elapsed time, and
 * setFrame pushes the chosen sprite to the renderers. A current frame of -1 means stopped; Stop
 * sets it and isPlaying reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Melnelin
{
	public class AnimatedSprite : MonoBehaviour
	{
		[Serializable]
		public class AnimatedSpriteAnimation
		{
			public string m_Name;
			public Sprite[] m_Frames;
			/// <summary>
			/// Used only when m_Frames is null or empty; each entry indexes into the m_Frames of
			/// the atlas chosen by setAtlas.
			/// </summary>
			public int[] m_FrameIndices;
			public bool m_Loop;
			/// <summary>
			/// Frame to jump back to after the last frame when m_Loop is set.
			/// </summary>
			public int m_LoopFrom;
			public float m_FPS = 30;
		}

		[Serializable]
		public class SpriteAtlas
		{
			public string name;
			public Sprite[] m_Frames;
		}

		public bool m_Autoplay;
		public bool m_UnscaledTime;
		public float m_FPS = 30f;

		public AnimatedSpriteAnimation[] m_Animations;

		public List<SpriteAtlas> m_Atlases;

		SpriteRenderer m_SpriteRenderer;
		Image m_Image;

		float m_Timer = 0;
		int m_CurrentFrame = -1;
		string m_CurrentAnimationName;
		AnimatedSpriteAnimation m_CurrentAnimation;
		int m_CurrentAtlas = 0;
		bool m_CheckedRenderer;

		void Awake()
		{
			// Shows frame 0 of the first animation but leaves it stopped, so nothing advances
			// until Play; this needs at least one entry in m_Animations.
			if (m_CurrentAnimation == null)
			{
				m_CurrentAnimation = m_Animations[0];
				setFrame(0);
				Stop();
			}
		}

		void Start()
		{
			if (m_Autoplay) Play();
		}

		public void Play(string name = null)
		{
			// The lookup only runs when the name changes. A name with no match keeps the previous
			// animation. Because the stored name starts out null, Play() with no argument keeps
			// the animation set in Awake.
			if (name != m_CurrentAnimationName)
			{
				m_CurrentAnimationName = name;

				for (int i = 0; i < m_Animations.Length; i++)
				{
					if (m_Animations[i].m_Name == name)
					{
						m_CurrentAnimation = m_Animations[i];
						break;
					}
				}
			}

			m_FPS = currentAnimation.m_FPS;
			m_Timer = 0;
			setFrame(0);
		}

		public bool isPlaying
		{
			get { return m_CurrentFrame >= 0; }
		}

		public void Stop()
		{
			m_CurrentFrame = -1;
			m_Timer = 0;
		}

		public AnimatedSpriteAnimation currentAnimation
		{
			get { return m_CurrentAnimation; }
		}

		void Update()
		{
			if (m_CurrentFrame < 0) return;
			if (m_UnscaledTime) updateFrame(Time.unscaledDeltaTime);
			else updateFrame(Time.deltaTime);
		}

		void updateFrame(float delta)
		{
			m_Timer += delta;
			// Several frames can pass in one update: at 30 FPS the step is about 0.033 s, so a 0.1
			// s delta advances three frames and leaves the remainder in m_Timer.
			float fpi = 1.0f / m_FPS;
			while (m_Timer > fpi)
			{
				m_Timer -= fpi;
				int newFrame = m_CurrentFrame + 1;
				if (newFrame < animationLength)
				{
					setFrame(newFrame);
				}
				else // last frame
				{
					// Example: five frames with m_LoopFrom 2 play 0,1,2,3,4,2,3,4 and so on.
					if (currentAnimation.m_Loop)
					{
						setFrame(currentAnimation.m_LoopFrom);
					}
					else
					{
						// setFrame clamps the out-of-range index back to the last frame, so that
						// frame stays shown after Stop.
						setFrame(newFrame);
						Stop();
					}
				}
			}
		}

		public void setAtlas(string atlasName)
		{
			m_CurrentAtlas = m_Atlases.FindIndex(x => x.name == atlasName);
		}

		int animationLength
		{
			get
			{
				// Own sprites take precedence over atlas indices, matching the choice made in
				// setFrame.
				return currentAnimation.m_Frames != null && currentAnimation.m_Frames.Length > 0
					? currentAnimation.m_Frames.Length
					: currentAnimation.m_FrameIndices.Length;
			}
		}

		void setFrame(int frame)
		{
			m_CurrentFrame = Mathf.Clamp(frame, 0, animationLength - 1);

			Sprite sprite = null;
			// A null entry in m_Frames hides the renderer instead of showing an empty sprite;
			// atlas frames are always shown.
			bool visible = false;

			if (currentAnimation.m_Frames != null && currentAnimation.m_Frames.Length > 0)
			{
				sprite = currentAnimation.m_Frames[m_CurrentFrame];
				visible = currentAnimation.m_Frames[m_CurrentFrame] != null;
			}
			else
			{
				sprite = m_Atlases[m_CurrentAtlas].m_Frames[currentAnimation.m_FrameIndices[m_CurrentFrame]];
				visible = true;
			}

			// The component lookup happens once, on the first frame set, and its result is reused
			// even if neither component was found.
			if (!m_CheckedRenderer)
			{
				m_CheckedRenderer = true;
				m_SpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
				m_Image = gameObject.GetComponent<Image>();
			}

			if (m_SpriteRenderer != null)
			{
				m_SpriteRenderer.sprite = sprite;
				m_SpriteRenderer.enabled = visible;
			}

			if (m_Image != null)
			{
				m_Image.sprite = sprite;
				m_Image.enabled = visible;
			}
		}
	}
}
