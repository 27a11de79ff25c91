/*
 * Animates a swaying stalk. On start it picks a random scale and a random grey brightness for the
 * top sprite. A trigger contact with any Rigidbody2D adds its velocity to the sway amplitude. Each
 * frame the amplitude decays and the phase advances, and the mid and high parts are offset by two
 * and four times the same offset, so the top bends furthest.
 */
using UnityEngine;

namespace Melnelin;

public class Stalk : MonoBehaviour
{
    public float m_AngleSpeed = 1.0f;
    public float m_Damp = 1.0f;
    public float m_MoveSpeed = 1.0f;
	
    public GameObject m_High;
    public GameObject m_Mid;
	
    Vector2 m_Offset = Vector2.zero;
    Vector2 m_Amplitude = Vector2.zero;
    float m_Angle = 0;
	
	public GameObject BumpEffect;

	// Use this for initialization
	void Start () {
		float randScale = Random.Range(0.8f,1.2f);
		transform.localScale = new Vector3(randScale,randScale,randScale);
		float randBrightness = Random.Range(0.8f, 1.0f);
		m_High.GetComponent<SpriteRenderer>().color = new Color(randBrightness, randBrightness, randBrightness, 1f);
	}
	
	public void OnTriggerEnter2D(Collider2D other) {
		var rigid = other.GetComponent<Rigidbody2D>();
		if (rigid != null) {
			giveImpulse(rigid.velocity);
			if (BumpEffect != null) {
				// The bump effect is removed after 3 seconds.
				Destroy(Utils.duplicate(BumpEffect, transform, true), 3);
			}
		}
	}
	
	private void giveImpulse(Vector2 impulse)
	{
		m_Amplitude += impulse;
	}
	
	void Update () {
		// With m_AngleSpeed 1 the phase advances by π per second, one full sway every 2 seconds.
		m_Angle += Time.deltaTime * Mathf.PI * m_AngleSpeed;
		// Decay is linear: an amplitude of 3 with m_Damp 1 is gone in 3 seconds.
		m_Amplitude = Vector2.MoveTowards(m_Amplitude, Vector2.zero, Time.deltaTime * m_Damp);
		
		
		
		// Sine on x and cosine on y make the tip trace an ellipse scaled by the amplitude.
		m_Offset = new Vector2(Mathf.Sin (m_Angle) * m_Amplitude.x * m_MoveSpeed, Mathf.Cos(m_Angle) * m_Amplitude.y * m_MoveSpeed);
		
		m_High.transform.localPosition = m_Offset * 4;
		m_Mid.transform.localPosition = m_Offset * 2;
	}
}
