/*
 * Shows a number from 0 to 999 with three sets of digit objects, one set per place. Update redraws
 * only when NumberValue differs from the last value drawn.
 */
using UnityEngine;

public class RealNumberUI : MonoBehaviour {

	public int NumberValue
	{
		get;
		set;
	}
	private int m_RecValue = 0;
	public Transform[] number100;
	public Transform[] number10;
	public Transform[] number1;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (m_RecValue != NumberValue)
		{
			m_RecValue = NumberValue;
			ChangeValue();
		}
	}

	private void ChangeValue()
	{
		// Each array is indexed by digit. For 157 the hundreds, tens and ones steps turn on index
		// 1, 5 and 7 and turn off the rest. Values of 1000 or more lose their thousands, so 1234
		// shows 234.
		int digit = NumberValue%1000/100;
		for (int i = 0; i < number100.Length; ++i)
		{
			if (i == digit)
			{
				number100[i].gameObject.SetActive(true);
			}
			else
			{
				number100[i].gameObject.SetActive(false);
			}
		}
		digit = NumberValue%100/10;
		for (int i = 0; i < number10.Length; ++i)
		{
			if (i == digit)
			{
				number10[i].gameObject.SetActive(true);
			}
			else
			{
				number10[i].gameObject.SetActive(false);
			}
		}
		digit = NumberValue%10;
		for (int i = 0; i < number1.Length; ++i)
		{
			if (i == digit)
			{
				number1[i].gameObject.SetActive(true);
			}
			else
			{
				number1[i].gameObject.SetActive(false);
			}
		}
	}
}
