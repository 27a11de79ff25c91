/*
 * Generates a procedural face from a nick by seeding Random with it through Utils.setRandomSeed.
 * It then draws a hue, colours, sprite choices and two indices, and returns them as a Bot.Config
 * with six face layers. Because every value comes from that seeded sequence, the order of the
 * Random calls decides the result for a given nick.
 */
using UnityEngine;

namespace Melnelin
{
    public class FaceBuilderLibrary : MonoBehaviour
    {

        public Sprite[] m_BodyM;
        public Sprite[] m_BodyF;
        public Sprite m_Screen;
        public Sprite m_ScreenStripesH;
        public Sprite m_ScreenStripesV;
        public Sprite[] m_HairF;
        public Sprite[] m_HairM;
        public Sprite[] m_FaceF;
        public Sprite[] m_FaceM;
        public Sprite[] m_HatF;
        public Sprite[] m_HatM;

        public Sprite[] Heads;

        /// <summary>
        /// The face hue is drawn between HueMin and HueMax.
        /// </summary>
        public float HueMin;
        public float HueMax = 1f;

        public Bot.Config getFace(string nick)
        {
            Utils.setRandomSeed(nick);

            float hue = Mathf.Lerp(HueMin, HueMax, Random.value);
            // Below 0.5, w picks the M arrays for hair, body, face and hat together; otherwise it
            // picks the F arrays.
            float w = Random.value;

            // The tone colour has saturation and value between 0.7 and 0.9.
            Color toneColor = Color.HSVToRGB(hue, Random.Range(70f, 90f) / 100f, Random.Range(70f, 90f) / 100f);
            // Zero saturation gives a grey with brightness between 0.7 and 1.
            Color lightColor = Color.HSVToRGB(1f, 0f, Random.Range(70f, 100f) / 100f);

            // The integer Range excludes its upper bound, so both indices fall in 0 to 99.
            int body = Random.Range(0, 100);
            int head = Random.Range(0, 100);

            // Hair hue is the face hue shifted by up to ±0.2 and wrapped with Repeat, so 0.9 +
            // 0.15 gives 0.05.
            return new Bot.Config
            {
                faceColor = toneColor,
                headColor = lightColor,
                bodySprite = body,
                headSprite = head,
                faceLayers = new FaceBuilder.FaceLayerConfig[] {
                    new FaceBuilder.FaceLayerConfig (m_Screen, toneColor),
                    new FaceBuilder.FaceLayerConfig (Random.value < 0.5f ? m_ScreenStripesH : m_ScreenStripesV, Color.white),
                    new FaceBuilder.FaceLayerConfig (Utils.randomItem(w < 0.5f ? m_HairM : m_HairF), Color.HSVToRGB(Mathf.Repeat (hue + Random.value * 0.4f - 0.2f, 1f), Random.Range(70f, 90f) / 100f, Random.Range(40f, 80f) / 100f)),
                    new FaceBuilder.FaceLayerConfig (Utils.randomItem(w < 0.5f ? m_BodyM : m_BodyF), Color.white),
                    new FaceBuilder.FaceLayerConfig (Utils.randomItem(w < 0.5f ? m_FaceM : m_FaceF), Color.green),
                    new FaceBuilder.FaceLayerConfig (Utils.randomItem(w < 0.5f ? m_HatM : m_HatF), Color.white),
                }
            };
        }
    }

}
