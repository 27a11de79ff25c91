/*
 * Drifts the transform toward random targets around its starting local position. If a
 * SpriteRenderer or Image exists, it also runs an endless coroutine that dims the alpha slightly
 * and then restores it. Update handles the drift, and the coroutine handles the flicker; both
 * derive from the values captured in Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    /* Moves the transform slightly in a random direction */
    public class LightSway : MonoBehaviour
    {
        public float m_MaxJitter = 0.3f;
        public float m_JitterSpeed = 1f;

        private Vector2 m_OriginPosition;
        private Vector2 m_JitterTarget;
        private SpriteRenderer m_Sprite;
        private Image m_Image;
        private Color m_OriginColor;
        /// <summary>
        /// Caps each flicker at a 15% drop from the original alpha.
        /// </summary>
        private float m_MaxFlickerAlphaDelta = 0.15f;

        private void Start()
        {
            m_OriginPosition = transform.localPosition;
            m_JitterTarget = m_OriginPosition;
            m_Sprite = GetComponent<SpriteRenderer>();
            m_Image = GetComponent<Image>();
            if (m_Sprite != null)
                m_OriginColor = m_Sprite.color;
            else if (m_Image != null)
                m_OriginColor = m_Image.color;
            if (m_Sprite != null || m_Image != null)
                StartCoroutine(flicker());
        }

        private IEnumerator flicker()
        {
            while (true)
            {
                // Each flicker starts after a random pause of 0.2 to 3.2 seconds.
                yield return new WaitForSeconds(0.2f + Random.value * 3);

                float alpha = m_OriginColor.a;
                // Target alpha falls between 85% and 100% of the original; e.g. alpha 1 with a
                // random value of 0.4 gives 0.94.
                float targetAlpha = alpha * (1-m_MaxFlickerAlphaDelta * Random.value);
                // Fades run at 0.5 to 0.8 alpha per second, so a 0.06 dip takes roughly a tenth of
                // a second each way.
                float speed = 0.5f + Random.value * 0.3f;
                var c = m_OriginColor;
                while (alpha > targetAlpha)
                {
                    // The Max and Min clamps make each loop end exactly on its target.
                    alpha = Mathf.Max(targetAlpha, alpha - Time.deltaTime * speed);
                    c.a = alpha;
                    // When both renderers exist, the SpriteRenderer is used.
                    if (m_Sprite != null)
                        m_Sprite.color = c;
                    else
                        m_Image.color = c;
                    yield return new WaitForEndOfFrame();
                }
                targetAlpha = m_OriginColor.a;
                while (alpha < targetAlpha)
                {
                    alpha = Mathf.Min(targetAlpha, alpha + Time.deltaTime * speed);
                    c.a = alpha;
                    if (m_Sprite != null)
                        m_Sprite.color = c;
                    else
                        m_Image.color = c;
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        private void Update()
        {
            // Lerping by deltaTime times the speed eases toward the target. Within 0.06 units of
            // it, a new target is chosen up to ±m_MaxJitter on each axis from the origin.
            var pos = Vector2.Lerp(transform.localPosition, m_JitterTarget, Time.deltaTime * m_JitterSpeed);
            if (Vector2.Distance(pos, m_JitterTarget) < 0.06f)
                m_JitterTarget = m_OriginPosition + new Vector2((Random.value-0.5f)*2f*m_MaxJitter, (Random.value - 0.5f) * 2f * m_MaxJitter);
            // The z coordinate is kept unchanged.
            transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
        }
    }
}
