/*
 * Keeps this object at the bottom centre of the main camera's view and turns an upward swipe into
 * a thrown ball. When a touch begins, the start point is stored. When that touch ends, a copy of
 * the ball template is launched with a speed scaled by swipe length, and the Shoot trigger fires.
 * m_HasPress links these two phases across frames.
 */
using UnityEngine;

public class ScreenBallCtrl : MonoBehaviour {
	public Transform ball;
	public Animator anim;
	private bool m_HasPress = false;
	private Vector3 m_StartPoint;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Viewport point (0.5, 0.05) is bottom centre, and 3 is the distance in front of the
		// camera.
		transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.05f, 3.0f));
		if(m_HasPress == false)
		{
			if(Input.touchCount != 0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Began)
				{
					m_HasPress = true;
					m_StartPoint = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
				}
			}
		}
		else
		{
			if(Input.touchCount != 0)
			{
				if(Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					float delta = ((Input.GetTouch(0).position.y - m_StartPoint.y) * 2.0f) / Screen.height;
					
					Mathf.Clamp01(delta);
				}
				if(Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					m_HasPress = false;
					// This is the upward travel as a share of half the screen height. On a
					// 1000-pixel screen, a 250-pixel swipe gives 0.5. After clamping, downward
					// swipes give 0 and swipes over 500 pixels give 1.
					float delta = ((Input.GetTouch(0).position.y - m_StartPoint.y) * 2.0f) / Screen.height;
					
					delta = Mathf.Clamp01(delta);
					Transform ballObj = Instantiate(ball, ball.position, ball.rotation) as Transform;
					// Setting localScale while the copy is parented here makes its size relative
					// to this object before it is detached.
					ballObj.parent = transform;
					ballObj.localScale = ball.localScale;
					ballObj.parent = null;
					ballObj.gameObject.SetActive(true);
					// Forward speed is 1 + 6·delta and upward speed is 1.75 + 8.75·delta. A zero
					// swipe still lobs the ball, and delta 1 gives 7 forward and 10.5 up.
					ballObj.rigidbody.velocity = Camera.main.transform.forward * 6.0f * delta + Camera.main.transform.forward
												+Camera.main.transform.up * 8.75f * delta + Camera.main.transform.up * 1.75f;
					// Random spin between -10 and 10 on each axis.
					ballObj.rigidbody.angularVelocity = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
					anim.SetTrigger("Shoot");
				}
			}
		}
	}
}
