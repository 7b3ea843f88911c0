/*
 * Drives one thrown ball: it keeps a fading shadow under the ball, plays a sound chosen by what
 * the ball hits, removes the ball after repeated wall hits, and reports a basket to
 * BasketBallCtrl. The distance it reports was measured when the ball appeared. Each sound plays on
 * a new copy of ballAudio, placed where ballAudio is, so several sounds can overlap.
 */
using UnityEngine;

public class RealBallCtrl : MonoBehaviour {

	public AudioClip ballShort;
	public AudioClip ballLong;
	public AudioClip ballInBasket;

	public AudioClip basketShort;
	public AudioClip basketLong;
	public Transform ballAudio;

	private int m_WallEnterCount = 2;
	private float m_Distance;
	public GameObject m_BasketTrigger;
	public Transform shadow;

	// Use this for initialization
	void Start () {
		// Measured once at Start, so the score depends on where the ball was when it appeared, not
		// on where it passes the hoop.
		m_Distance = Vector3.Distance(transform.position, m_BasketTrigger.transform.position);
	}
	
	// Update is called once per frame
	void Update () {
		// The shadow sits on the ground plane at y = 0 below the ball, so height is the ball's
		// distance from it.
		shadow.position = new Vector3(transform.position.x, 0f, transform.position.z);
		shadow.rotation = Quaternion.identity;

		float height = Vector3.Distance(transform.position, shadow.position);
		if (height < 5f)
		{
			// Alpha goes from 0.5 at the ground to 0 at height 5. At height 2.5 it is 0.25.
			float alpha = Mathf.Lerp(0.5f, 0f, height/5f);

			shadow.GetChild(0).renderer.material.color = new Color(1f, 1f, 1f, alpha);
		}
		else
		{
			shadow.GetChild(0).renderer.material.color = new Color(1f, 1f, 1f, 0);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.name == "Wall")
		{
			// The counter starts at 2. The first and second wall hits take it to 1 and 0, and the
			// third finds 0 and destroys the ball. Destroy waits until the end of the frame, so
			// that hit still plays its sound.
			if (m_WallEnterCount <= 0)
			{
				Destroy(gameObject);
			}
			m_WallEnterCount--;

			Transform t = (Transform)Instantiate(ballAudio, ballAudio.position, Quaternion.identity);
			t.gameObject.SetActive(true);
			t.audio.clip = ballLong;
			t.audio.Play();
		}
		else if (collision.collider.name == "Basketball(Clone)")
		{
			Transform t = (Transform)Instantiate(ballAudio, ballAudio.position, Quaternion.identity);
			t.gameObject.SetActive(true);
			t.audio.clip = ballShort;
			t.audio.Play();
		}
		else if (collision.collider.name == "reduce01:pTorus1Shape")
		{
			Transform t = (Transform)Instantiate(ballAudio, ballAudio.position, Quaternion.identity);
			t.gameObject.SetActive(true);
			t.audio.clip = basketLong;
			t.audio.volume = 0.3f;
			t.audio.Play();
		}
		else if (collision.collider.name == "BasketStand")
		{
			Transform t = (Transform)Instantiate(ballAudio, ballAudio.position, Quaternion.identity);
			t.gameObject.SetActive(true);
			t.audio.clip = ballShort;
			t.audio.Play();
		}
		else
		{
			Transform t = (Transform)Instantiate(ballAudio, ballAudio.position, Quaternion.identity);
			t.gameObject.SetActive(true);
			t.audio.clip = ballShort;
			t.audio.Play();
		}
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.name == "BasketTrigger")
        {
            // A basket counts only if the ball's centre is above the trigger when it enters, so a
            // ball that comes up through the net from below scores nothing.
            if (transform.position.y > m_BasketTrigger.transform.position.y)
            {
				FindObjectOfType<BasketBallCtrl>().BallIn(m_Distance, gameObject);

				Transform t = (Transform)Instantiate(ballAudio, ballAudio.position, Quaternion.identity);
				t.gameObject.SetActive(true);
				t.audio.clip = ballInBasket;
				t.audio.Play();
            }
        }
    }
}
