/*
 * Runs a timed basketball game. RealBallCtrl reports each basket through BallIn, which starts a
 * round if none is running and otherwise scores the shot by its distance. OnPlaying counts the
 * round down once per frame and pushes the time and scores to the RealTimeUI and RealNumberUI
 * displays. When the time runs out it keeps the best score in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;

public class BasketBallCtrl : MonoBehaviour {

	private const float One_Game_Time = 90f;
	private int m_Score = 0;
	private int m_TopScore = 0;
	private float m_GameTimer = 0f;
	private bool m_IsPlaying;
	private GameObject m_LastBall;

	public RealTimeUI	timeUI;
	public RealNumberUI curScoreUI;
	public RealNumberUI topScoreUI;

	// Use this for initialization
	void Start () {
		m_TopScore = PlayerPrefs.GetInt("SightPlusBasketballTopScore", 0);
		topScoreUI.NumberValue = m_TopScore;
	}
	
	// Update is called once per frame
	void Update () {

	}

	public void BallIn(float distance, GameObject ball)
	{
		// The basket that starts a round earns no points.
		if (!m_IsPlaying)
		{
			StartCoroutine(OnPlaying());
		}
		else if (ball != m_LastBall)
		{
			// m_LastBall stops the same ball from scoring twice in a row.
			m_LastBall = ball;
			// Points by distance: 7 gives 3, 4 gives 2 and 2 gives -1. The clamp keeps a score of
			// 0 at 0 after a short shot.
			int points = -1;
			if (distance > 6f)
			{
				points = 3;
			}
			else if (distance > 2.5f)
			{
				points = 2;
			}

			m_Score = Mathf.Clamp(m_Score+points, 0, 999);
			Debug.Log(m_Score);
			curScoreUI.NumberValue = m_Score;
			curScoreUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
		}
	}

	IEnumerator OnPlaying()
	{
		if (!m_IsPlaying)
		{
			m_GameTimer = One_Game_Time;
			m_Score = 0;
			
			m_IsPlaying = true;
			timeUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
			while (m_IsPlaying)
			{
				m_GameTimer -= Time.deltaTime;
				if (m_GameTimer <= 0f)
				{
					if (m_Score > m_TopScore)
					{
						m_TopScore = m_Score;
						topScoreUI.NumberValue = m_TopScore;
						PlayerPrefs.SetInt("SightPlusBasketballTopScore", m_TopScore);
						topScoreUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
					}
					
					m_GameTimer = 0f;
					m_Score = 0;
					curScoreUI.NumberValue = 0;
					m_IsPlaying = false;
					timeUI.TimeValue = (int)m_GameTimer;
				}
				else
				{
					// Adding 1 shows whole seconds rounded up, so 89.4 left shows 90 and 0.3 shows
					// 1. The display reaches 0 only when the round ends.
					timeUI.TimeValue = (int)m_GameTimer+1;
				}
				
				yield return new WaitForEndOfFrame();
			}
			
			timeUI.GetComponent<PlayMakerFSM>().SendEvent("Shake");
		}
	}
}
