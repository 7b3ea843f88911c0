/*
 * Shows a count of seconds as MM:SS with four sets of digit objects, one set per place. Update
 * redraws only when TimeValue changes.
 */
using UnityEngine;

public class RealTimeUI : MonoBehaviour {

	public int TimeValue
	{
		get;
		set;
	}
	private int m_RecTime;
	public Transform[] minute10;
	public Transform[] minute1;
	public Transform[] second10;
	public Transform[] second1;

	// Use this for initialization
	void Start () {
		// Taking the starting value means nothing is redrawn until TimeValue first changes.
		m_RecTime = TimeValue;
	}
	
	// Update is called once per frame
	void Update () {
		if (m_RecTime != TimeValue)
		{
			m_RecTime = TimeValue;
			ChangeTime();
		}
	}

	private void ChangeTime()
	{
		// For 90 seconds this gives 1 minute and 30 seconds, so the four places show 0, 1, 3 and
		// 0. Minutes above 99 lose their hundreds.
		int minutes = TimeValue/60;
		int seconds = TimeValue%60;

		int digit = minutes%100/10;
		for (int i = 0; i < minute10.Length; ++i)
		{
			if (i == digit)
			{
				minute10[i].gameObject.SetActive(true);
			}
			else
			{
				minute10[i].gameObject.SetActive(false);
			}
		}
		digit = minutes%10;
		for (int i = 0; i < minute1.Length; ++i)
		{
			if (i == digit)
			{
				minute1[i].gameObject.SetActive(true);
			}
			else
			{
				minute1[i].gameObject.SetActive(false);
			}
		}
		//sec
		digit = seconds%100/10;
		for (int i = 0; i < second10.Length; ++i)
		{
			if (i == digit)
			{
				second10[i].gameObject.SetActive(true);
			}
			else
			{
				second10[i].gameObject.SetActive(false);
			}
		}
		digit = seconds%10;
		for (int i = 0; i < second1.Length; ++i)
		{
			if (i == digit)
			{
				second1[i].gameObject.SetActive(true);
			}
			else
			{
				second1[i].gameObject.SetActive(false);
			}
		}
	}
}
